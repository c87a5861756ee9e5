/*
 * Loads the saved sampling setup for quality indicators from the database and shows one row of
 * controls per indicator, each for a module, an indicator number and a sample set ("Flagged Cases"
 * or "Unflagged"). The user can add and remove rows and type either a sampling percentage or an
 * expected case count for each row. Setup builds SPIndicator objects into the shared Indicators
 * list, and LayoutIndicators stacks their controls in IndicatorListPanel. The LostFocus handlers
 * keep each row's percentage and count in step. TallyCases is called after every change to refresh
 * the totals and the Adjust button, and CompleteScreen replaces every sample_indicators row with
 * one row per entry in Indicators.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Windows.Forms;

namespace QUALANIX
{
	/// <summary>
	/// Wizard Screen: Select Quality Indicators and Sampling Parameters
	/// </summary>
	public class WSampleParameters : GWizardScreen
	{
        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.Label HeadingIndicator;
        private System.Windows.Forms.Label HeadingSampleSet;
        private System.Windows.Forms.Label HeadingProb;
        private System.Windows.Forms.Panel IndicatorListPanel;
        private System.Windows.Forms.Label HeadingCases;
        private System.Windows.Forms.Label HeadingObserved;
        private System.Windows.Forms.Label LabelTotalCases;
        private System.Windows.Forms.Label ShowTotalCases;
        private System.Windows.Forms.Button AdjustProbabilties;
        private System.Windows.Forms.TextBox DesiredCases;
        private System.Windows.Forms.Label LabelDesiredCass;
        /// <summary>
        /// AddIndicatorButton, SelectModule, SelectIndicator, SelectSet and CancelInd share the row
        /// below the last indicator. The four pickers are only visible between a click on
        /// AddIndicatorButton and the next CancelInd_Click, which every LayoutIndicators call
        /// makes.
        /// </summary>
        private System.Windows.Forms.Button AddIndicatorButton;
        private System.Windows.Forms.ComboBox SelectIndicator;
        private System.Windows.Forms.ComboBox SelectModule;
        private System.Windows.Forms.Label ShowTotalAvail;
        private System.Windows.Forms.Label LabelTheWordAvail;
        private System.Windows.Forms.Label LabelTheWordOf;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button CancelInd;
        private System.Windows.Forms.ComboBox SelectSet;

        /// <summary>
        /// Internal class used for holding a collection of indicators
        /// </summary>
        private class SPIndicator
        {
            /// <summary>
            /// Module identifies the general type of indicator (PSI, PQI etc)
            /// </summary>
            public string module;

            /// <summary>
            /// Which indicator in the module
            /// </summary>
            public int indicatorNumber;

            /// <summary>
            /// Either "Flagged Cases" or "Unflagged"
            /// </summary>
            public string sampleSet;

            /// <summary>
            /// Number of cases that meet criteria, these will be the "Flagged Cases"
            /// </summary>
            public int numerator;

            /// <summary>
            /// Total number of cases which could be flagged.  Sum of Flagged and UnFlagged
            /// </summary>
            public int denominator;

            /// <summary>
            /// When false, the counts label shows the numerator alone. Setup and the add pickers
            /// also refuse the "Unflagged" set for such an indicator, but this class itself does
            /// not check it.
            /// </summary>
            public bool hasDenominator;

            /// <summary>
            /// availCases is the actual number to pick from.  
            /// If sampleSet is flagged cases, this will be numerator
            /// If sampleSet is Unflagged, this will be denominator-numerator
            /// </summary>
            public int availCases;


            /// <summary>
            /// specify probability that each case selected.
            /// A number from zero to one.
            /// </summary>
            public float probability;

            /// <summary>
            /// Number of cases to actually select for sampling
            /// </summary>
            public int expectedCount;

            /// <summary>
            /// Label showing the indicator name
            /// </summary>
            public Label showName = new Label();

            /// <summary>
            /// Label showing observed numerator and/or denominator
            /// </summary>
            public Label showCounts = new Label();

            /// <summary>
            /// Label showing the sample set.
            /// </summary>
            public Label showSampleSet = new Label();
            /// <summary>
            /// These are the row's editable count and percentage boxes and its Remove button. The
            /// form attaches their handlers, and each handler finds the owning row by comparing the
            /// sender with these references.
            /// </summary>
            public TextBox targetCount = new TextBox();
            public TextBox targetProb = new TextBox();
            public Button removeButton = new Button();
            public Label pctSign = new Label();

            /// <summary>
            /// Negative counts are raised to 0 before anything else uses them. probability and
            /// expectedCount are still 0 here, so both boxes show "0" until SetProb or a LostFocus
            /// handler changes them.
            /// </summary>
            public SPIndicator(string module, int indicatorNumber, string sampleSet, string desc, int numerator, int denominator, bool hasDenominator)
            {
                if (numerator < 0) numerator = 0;
                if (denominator < 0) denominator = 0;

                this.module = module;
                this.indicatorNumber = indicatorNumber;
                this.showName.Text = desc;
                this.sampleSet = sampleSet;
                this.numerator = numerator;
                this.denominator = denominator;
                this.hasDenominator = hasDenominator;
                if (hasDenominator)
                {
                    this.showCounts.Text = numerator + " / " + denominator;
                }
                else
                {
                    this.showCounts.Text = numerator.ToString();
                }
                this.showSampleSet.Text = sampleSet;
                this.targetProb.Text = this.probability.ToString();
                this.targetCount.Text = this.expectedCount.ToString();
                this.pctSign.Text = "%";
                // Any set other than "Flagged Cases" is counted as denominator minus numerator;
                // for example, numerator 40 and denominator 1000 give 40 available for "Flagged
                // Cases" and 960 for "Unflagged".
                availCases = sampleSet == "Flagged Cases" ? numerator : denominator - numerator;
                this.removeButton.Text = "Remove";
            }

            /// <summary>
            /// Treats prob as a percentage, because it is divided by 100, and sets the expected
            /// count and both text boxes from it. For example, 25 with 960 available gives
            /// Convert.ToInt32(240.0) = 240. No range check is made here.
            /// </summary>
            public void SetProb(float prob)
            {
                this.probability = prob;
                this.expectedCount = Convert.ToInt32((prob / 100f) * availCases);
                this.targetProb.Text = prob.ToString();
                this.targetCount.Text = this.expectedCount.ToString();
            }

            /// <summary>
            /// Gives the point just below this row's name label plus the gap, which
            /// LayoutIndicators uses as the next row's Y.
            /// </summary>
            public Point NextLocation(int spacing)
            {
                return new Point(this.showName.Location.X, this.showName.Location.Y + this.showName.Height + spacing);
            }

            /// <summary>
            /// Lines each control up under its column heading at row height Ys. The two text boxes
            /// are 30 pixels narrower than their headings to leave room for the "%" label after the
            /// percentage box and the Remove button after the count box. tabSequence is passed by
            /// value, so the caller adds 3 per row itself; the order is percentage, count, Remove.
            /// Calling this again only moves the controls, since setting Parent to the same panel
            /// keeps them in place.
            /// </summary>
            public void SetLocationsAndSizes(Panel parent, int Ys, int heights, Label nameHeading,  Label countHeading,  Label setHeading, Label targetCountHeading, Label probHeading, int tabSequence)
            {
                this.showName.Location = new System.Drawing.Point(nameHeading.Location.X, Ys);
                this.showName.Size = new System.Drawing.Size(nameHeading.Width, heights);
                this.showName.Parent = parent;

                this.showCounts.Location = new System.Drawing.Point(countHeading.Location.X, Ys);
                this.showCounts.Size = new System.Drawing.Size(countHeading.Width, heights);
                this.showCounts.Parent = parent;

                this.showSampleSet.Location = new System.Drawing.Point(setHeading.Location.X, Ys);
                this.showSampleSet.Size = new System.Drawing.Size(setHeading.Width, heights);
                this.showSampleSet.Parent = parent;

                this.targetProb.Location = new System.Drawing.Point(probHeading.Location.X, Ys);
                this.targetProb.Size = new System.Drawing.Size(probHeading.Width - 30, heights);
                this.targetProb.Parent = parent;
                this.targetProb.TabIndex = tabSequence++;

                this.targetCount.Location = new System.Drawing.Point(targetCountHeading.Location.X, Ys);
                this.targetCount.Size = new System.Drawing.Size(targetCountHeading.Width - 30, heights);
                this.targetCount.Parent = parent;
                this.targetCount.TabIndex = tabSequence++;

                this.pctSign.Location = new System.Drawing.Point(targetProb.Location.X+ targetProb.Width, Ys);
                this.pctSign.Size = new System.Drawing.Size(20, heights);
                this.pctSign.Parent = parent;

                this.removeButton.Location = new System.Drawing.Point(this.targetCount.Location.X + this.targetCount.Width + 4, Ys - 3);
                this.removeButton.Font = new Font(parent.Font.FontFamily, 8, FontStyle.Regular);
                this.removeButton.Margin = new Padding(0);
                this.removeButton.AutoSize = true;
                this.removeButton.Parent = parent;
                this.removeButton.TabIndex = tabSequence++;

            }

            /// <summary>
            /// Releases all seven of the row's controls. The caller must also take the object out
            /// of Indicators, or later handlers and tallies would still see it.
            /// </summary>
            public void Dispose()
            {
                showName.Dispose();
                showCounts.Dispose();
                showSampleSet.Dispose();
                targetCount.Dispose();
                targetProb.Dispose();
                removeButton.Dispose();
                pctSign.Dispose();

            }
        }

        /// <summary>
        /// Holds SPIndicator entries in display and tab order. Setup adds them in database order
        /// and AddNewIndicator appends to the end.
        /// </summary>
        private ArrayList Indicators = new ArrayList();
        /// <summary>
        /// Row height and the vertical gap between rows, in pixels, used by LayoutIndicators.
        /// </summary>
        private int indHeight = 18;
        private int indicatorSpacing = 10;
        /// <summary>
        /// Maps the display names in SelectIndicator to indicator numbers. It is rebuilt on every
        /// module change and holds only the indicators currently offered.
        /// </summary>
        private Hashtable indicatorNumbers = new Hashtable();
        /// <summary>
        /// Display names of indicators whose summarize_den is not "Y". Only Contains is used, to
        /// withhold "Unflagged" from SelectSet.
        /// </summary>
        private Hashtable indsThatDontHaveDenominators = new Hashtable();

        /// <summary>
        /// Both totals are written only by TallyCases. TotalAvailCases also bounds the desired
        /// count that DesiredCases_TextChanged accepts.
        /// </summary>
        public int TotalAvailCases = 0;
        public int TotalCases = 0;

        public WSampleParameters()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The Back button is hidden on this screen, and Setup fills the rows from the database
			// before the screen is shown.
			helpPage = Help.Select_Sampling_Parameters;
            
            Buttons.BackBtn.Visible = false;

            this.Setup();

		}


        /// <summary>
        /// Uses one connection for two reads. The first read fills SelectModule, which stays hidden
        /// until Add Indicator is clicked. The second reads the saved sample rows, joined to
        /// indicators for their names and totals. Bad rows are reported and skipped, the others
        /// become rows, and then the totals and layout are computed. The connection is closed in
        /// finally whether or not a query fails.
        /// </summary>
        private void Setup()
        {
            SqlConnection OTMConn = null;
            SqlDataReader dr = null;
            string query = null;

            try
            {
                SelectModule.Items.Clear();
                SelectModule.Visible = false;
                SelectIndicator.Visible = false;

                OTMConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                OTMConn.Open();

                query = "SELECT module FROM modules ";
                SqlCommand cmd = new SqlCommand(query, OTMConn);

                dr = cmd.ExecuteReader();
                while(dr.Read())
                {
                    SelectModule.Items.Add((string)dr["module"]);
                }
                dr.Close();

                

                // get current sample settings from the database
                
                query = "SELECT ind.name, samp.module, samp.indicator_number, samp.sample_type, samp.sampling_probability, " +
                    " ind.total_numerator, ind.total_denominator, ind.summarize_den " +
                    " FROM sample_indicators samp " +
                    " JOIN indicators ind ON samp.module = ind.module AND samp.indicator_number = ind.indicator_number " +
                    " ORDER BY 2, 3, 4";





                
                // ORDER BY 2, 3, 4 sorts by module, indicator number and sample type, so both sets
                // of one indicator appear next to each other.
                dr = new SqlCommand(query, OTMConn){CommandTimeout=global.options.QueryShortTimeout}.ExecuteReader();
                while (dr.Read())
                {
                    string module = (string)dr["module"];
                    string set = (string)dr["sample_type"];
                    string desc = (string)dr["name"];
                    // indicator_number is read as a smallint. An indicator has a denominator only
                    // when summarize_den reads "Y".
                    int indicatorNumber = (Int16)dr["indicator_number"];
                    bool hasDenominator = dr["summarize_den"].ToString() == "Y";
                    // NULL totals count as 0 cases.
                    int numerator = (dr["total_numerator"] == System.DBNull.Value ? 0 : (int)dr["total_numerator"]);
                    int denominator = (dr["total_denominator"] == System.DBNull.Value ? 0 : (int)dr["total_denominator"]);
                    // A NULL or NaN stored probability becomes 0, so the row starts with no cases
                    // selected.
                    double prob = dr["sampling_probability"] == System.DBNull.Value ? 0 : (double)dr["sampling_probability"];
                    if (double.IsNaN(prob)) prob = 0;

                    // Only the two set names that SPIndicator understands are accepted. An
                    // "Unflagged" row is also rejected when the indicator has no denominator,
                    // because it would have nothing to draw from.
                    if (set != "Flagged Cases" && set != "Unflagged")
                    {
                        global.Logger.ShowError("Invalid sample type for " + module + indicatorNumber + ": " + set);
                        continue;
                    }
                    if (!hasDenominator && set == "Unflagged")
                    {
                        global.Logger.ShowError("Invalid sample selection: " + module + indicatorNumber + " cannot select " + set + " since there is no discharge based denominator.");
                        continue;
                    }
                    

                    // This format must match the one built in SelectModule_SelectedIndexChanged,
                    // since AddNewIndicator uses the combo text as the row name.
                    string displayName = module + indicatorNumber + " - " + desc;

                    SPIndicator indicator = new SPIndicator(module, indicatorNumber, set, displayName, numerator, denominator, hasDenominator);
                    Indicators.Add(indicator);
                    // Computes the expected count and fills both boxes from the stored percentage.
                    indicator.SetProb((float)prob);

                    indicator.targetProb.LostFocus += new EventHandler(targetProb_LostFocus);
                    indicator.targetCount.LostFocus += new EventHandler(targetCount_LostFocus);
                    indicator.removeButton.Click += new EventHandler(removeButton_Click);
                }
                dr.Close();

                // Totals are computed first. LayoutIndicators then places the rows and, through
                // CancelInd_Click, hides the pickers.
                TallyCases();
                LayoutIndicators();
            }
            catch (SqlException exc)
            {
                global.Logger.ShowQuery("Get indicators", query);
                global.Logger.ShowError(exc);
            }
            catch (Exception e)
            {
                global.Logger.ShowError(e);
            }
            finally
            {
                if (OTMConn != null && OTMConn.State == ConnectionState.Open)
                    OTMConn.Close();
            }
        }

        /// <summary>
        /// Linear scan of Indicators. A row counts as present only when module, number and set all
        /// match; it keeps the same indicator and set from being added twice.
        /// </summary>
        private bool AlreadyHas(string set, string module, int indicatorNumber)
        {
            foreach(SPIndicator i in Indicators)
            {
                if(i.module == module && i.indicatorNumber == indicatorNumber && i.sampleSet == set)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the indicator list and both lookup tables for the chosen module.
        /// AddIndicatorButton_Click also calls it with nulls so that the list reflects rows added
        /// or removed since. SelectSet is cleared and disabled until an indicator is picked.
        /// </summary>
        private void SelectModule_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            SqlConnection OTMConn = null;
            SqlDataReader dr = null;

            try
            {
                this.SelectIndicator.Items.Clear();
                indicatorNumbers.Clear();
                indsThatDontHaveDenominators.Clear();

                OTMConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                OTMConn.Open();




                string query = "SELECT module, indicator_number, name, summarize_den FROM indicators " +
                    " WHERE module = @module " +
                    " ORDER BY indicator_number ";
                SqlCommand cmd = new SqlCommand(query, OTMConn){CommandTimeout=global.options.QueryShortTimeout};
                cmd.Parameters.Add(new SqlParameter("@module", SqlDbType.VarChar)).Value = ((string)this.SelectModule.SelectedItem).ToString();
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    int indicatorNumber = (Int16)dr["indicator_number"];
                    string module = (string)dr["module"];
                    bool hasDenominator = dr["summarize_den"].ToString() == "Y";
                    string displayName = module + indicatorNumber + " - " + dr["name"].ToString();
                    if (!hasDenominator)
                    {
                        // Recorded so that SelectIndicator_SelectedIndexChanged can leave out
                        // "Unflagged" for this indicator.
                        this.indsThatDontHaveDenominators.Add(displayName, displayName);
                    }

                    // An indicator is left out only when nothing remains to add. That means it
                    // already has "Flagged Cases" and it either already has "Unflagged" or has no
                    // denominator.
                    if (this.AlreadyHas("Flagged Cases", module, indicatorNumber) &&
                        (this.AlreadyHas("Unflagged", module, indicatorNumber)
                        || hasDenominator == false))
                    {
                        continue;
                    }

                    SelectIndicator.Items.Add(displayName);
                    indicatorNumbers.Add( displayName, indicatorNumber);

                }
                dr.Close();
                SelectIndicator.Enabled = true;
                SelectSet.Enabled = false;
                SelectSet.Items.Clear();
            }
            catch (SqlException exc)
            {
                global.Logger.ShowError(exc);
            }
            catch (Exception exc)
            {
                global.Logger.ShowError(exc);
            }
            finally
            {
                if (OTMConn != null && OTMConn.State == ConnectionState.Open)
                    OTMConn.Close();
            }
        }

        /// <summary>
        /// Stacks the rows from Y = 0 and then moves the add button and pickers to the row after
        /// the last one. With indHeight 18 and spacing 10, rows sit at 0 and 28, and with two rows
        /// the add controls go to 56 + 10 = 66; with no rows they go to 10. Tab indices run 0, 1, 2
        /// for row 0, then 3, 4, 5 for row 1, and so on. The closing CancelInd_Click call hides the
        /// pickers after every relayout.
        /// </summary>
        private void LayoutIndicators()
        {
            try
            {
                int tabSequence = 0;
                Point loc = new Point(0, 0);
                foreach (SPIndicator i in Indicators)
                {
                    i.SetLocationsAndSizes(this.IndicatorListPanel, loc.Y, indHeight, HeadingIndicator, HeadingObserved, HeadingSampleSet, HeadingCases, HeadingProb, tabSequence);
                    tabSequence += 3;
                    loc = i.NextLocation(indicatorSpacing);
                }
                loc.Y += indicatorSpacing;
                this.AddIndicatorButton.Location = new System.Drawing.Point(this.AddIndicatorButton.Location.X, loc.Y);
                this.SelectModule.Location = new System.Drawing.Point(this.SelectModule.Location.X, loc.Y);
                this.SelectIndicator.Location = new System.Drawing.Point(this.SelectIndicator.Location.X, loc.Y);
                this.SelectSet.Location = new System.Drawing.Point(this.SelectSet.Location.X, loc.Y);
                this.CancelInd.Location = new System.Drawing.Point(this.CancelInd.Location.X, loc.Y);
                this.CancelInd_Click(null, null);
            }
            catch(Exception e)
            {
                global.Logger.ShowError(e);
            }
        }

        /// <summary>
        /// Scales the percentages so that the summed expected counts approach the typed count. Rows
        /// at exactly 100 are held fixed and the others are multiplied by (count - fixed cases) /
        /// other cases. If the fixed rows alone reach the count, they are scaled down and all other
        /// rows go to 0. A row pushed past 100 is clamped to 100 and the pass repeats with that row
        /// now fixed, until a pass clamps none. Example: count 300, row A at 100% with 50 cases, B
        /// at 10% of 1000 (100), C at 20% of 500 (100). adjust = 250 / 200 = 1.25, so B becomes
        /// 12.5% (125) and C becomes 25% (125), a total of 300.
        /// </summary>
        private void AdjustProbabilties_Click(object sender, EventArgs e)
        {
            if (!int.TryParse(this.DesiredCases.Text, out int count))
            {
                return;
            }

            bool keepGoing = true;
            while (keepGoing)  // note: if a probability is over 100%, we can get in trouble, so we have to recalculate this when that happens until we reach equilibrium.
            {
                keepGoing = false;
                global.Logger.Log("Adjusting probabilities to get " + count + " cases.");
                TallyCases();
                // With no cases expected at all there is nothing to scale, so the user is asked to
                // enter percentages first.
                if (this.TotalCases == 0)
                {
                    MessageBox.Show("You must first set the probabilities to nonzero values before you can auto adjust them.");
                    return;
                }
                int usedCases = 0;  // cases used at 100%
                int unusedCases = 0;  // cases not at 100%
                float used = 0;
                float unused = 0;

                foreach (SPIndicator i in this.Indicators)
                {
                    if (i.probability == 100)
                    {
                        usedCases += i.expectedCount;
                        used++;
                    }
                    else
                    {
                        unusedCases += i.expectedCount;
                        unused++;
                    }
                }
                global.Logger.Log(used + " indicators (" + usedCases + " cases) are set at 100% and will not be scaled.");
                float multiplier = 1;
                float adjust = 1;
                // This compares the count with the sum of each row's rounded expectedCount, not
                // with TotalCases, so the two can differ by rounding.
                if (usedCases + unusedCases == count)
                {
                    global.Logger.Log("Leaving current probabilities, because we already have the desired cases.");
                    return;
                }

                else if (usedCases >= count)
                {
                    // Example: count 40 with fixed rows totalling 50 cases gives multiplier 0.8,
                    // so each 100% row becomes 80%.
                    multiplier = (float)count / (float)usedCases;
                    adjust = 0;
                }
                else
                {
                    // Example of clamping: count 400, C at 90% of 100 (90) and B at 10% of 1000
                    // (100). adjust is about 2.1, so C would pass 100 and is clamped. In the next
                    // pass C's 100 cases are fixed and B is scaled by about 300 / 210 to roughly
                    // 30%.
                    float scale = count - usedCases;
                    multiplier = 1;
                    adjust = scale / unusedCases;
                }
                global.Logger.Log("Leaving " + used + " indicators at 100% and adjusting " + unused + " other indicators by " + adjust);
                foreach (SPIndicator i in this.Indicators)
                {
                    // Rows whose factor is exactly 1 are skipped, so their percentages stay as
                    // typed.
                    float change = i.probability == 100 ? multiplier : adjust;
                    if (change != 1)
                    {
                        if (i.probability * change <= 100)
                        {
                            i.SetProb(i.probability * change);
                        }
                        else
                        {
                            i.SetProb(100);
                            keepGoing = true;
                            global.Logger.Log("New probability for " + i.module + i.indicatorNumber + " is over 100%.  Setting to 100.");
                        }
                    }
                }
                TallyCases();
                if (keepGoing) global.Logger.Log("Repeating adjustment because probabilities were truncated at 100%.");
            }
        }

        /// <summary>
        /// Adjust is enabled only for a whole number from 1 to TotalAvailCases, and only when some
        /// cases are already expected. TallyCases calls this with nulls, so the button follows
        /// every change to the totals.
        /// </summary>
        private void DesiredCases_TextChanged(object sender, EventArgs e)
        {
            if (int.TryParse(this.DesiredCases.Text, out int count))
            {
                this.AdjustProbabilties.Enabled = count > 0 && count <= this.TotalAvailCases && this.TotalCases > 0;
            }
            else this.AdjustProbabilties.Enabled = false;
        }

        /// <summary>
        /// Offers only the sets the chosen indicator does not have yet, and also withholds
        /// "Unflagged" when the indicator has no denominator. Choosing an item in SelectSet adds
        /// the row at once.
        /// </summary>
        private void SelectIndicator_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            string module = (string)this.SelectModule.SelectedItem;
            string ind = (string)this.SelectIndicator.SelectedItem;
            if (ind == null) return;
            int indicatorNumber = (int)indicatorNumbers[ind];


            this.SelectSet.Items.Clear();
            if (!this.AlreadyHas("Flagged Cases", module, indicatorNumber))
            {
                this.SelectSet.Items.Add("Flagged Cases");
            }
            if (!this.AlreadyHas("Unflagged", module, indicatorNumber) && !this.indsThatDontHaveDenominators.Contains(ind))
            {
                this.SelectSet.Items.Add("Unflagged");
            }
            this.SelectSet.Enabled = true;
        }

        /// <summary>
        /// Adds the row as soon as a set is chosen. Calls with no selected item are ignored.
        /// </summary>
        private void SelectSet_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.SelectSet.SelectedItem != null)
            {
                this.AddNewIndicator((string)this.SelectSet.SelectedItem);
            }
        }

        /// <summary>
        /// Shows the pickers in place of the Add button. If a module is already selected, its
        /// indicator list is rebuilt so that rows added or removed since are taken into account;
        /// otherwise the indicator combo stays disabled until a module is picked.
        /// </summary>
        private void AddIndicatorButton_Click(object sender, System.EventArgs e)
        {
            SelectModule.Visible = true;
            SelectIndicator.Visible = true;
            SelectSet.Visible = true;
            CancelInd.Visible = true;
            this.AddIndicatorButton.Visible = false;

            if (SelectModule.SelectedIndex >= 0)
                SelectModule_SelectedIndexChanged(null, null);
            else
            {
                SelectIndicator.Enabled = false;
            }
        }

        /// <summary>
        /// Hides the pickers and shows the Add button again, leaving the combo selections as they
        /// were. LayoutIndicators also calls it with nulls.
        /// </summary>
        private void CancelInd_Click(object sender, System.EventArgs e)
        {
            AddIndicatorButton.Visible = true;
            SelectModule.Visible = false;
            SelectIndicator.Visible = false;
            SelectSet.Visible = false;
            CancelInd.Visible = false;
        }


        /// <summary>
        /// Reads the current totals and summarize_den for the picked indicator and adds a row for
        /// the given set, starting at 0% and 0 cases since SetProb is not called. The row is named
        /// with the combo text, which uses the same format as Setup. Layout runs before the tally
        /// and the focus call so that the new percentage box is placed before it takes focus.
        /// </summary>
        private void AddNewIndicator(string setType)
        {
            SqlConnection OTMConn = null;
            SqlDataReader dr = null;
            try
            {
                // get currently selected indicator

                string module = (string)this.SelectModule.SelectedItem;
                string ind = (string)this.SelectIndicator.SelectedItem;
                if (ind == null || !this.indicatorNumbers.Contains(ind))
                {
                    global.Logger.Log("\tIndicator " + module + ind + " does not exist");
                    return;
                }
                int indicatorNumber = (int)indicatorNumbers[ind];


                OTMConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));
                OTMConn.Open();

                string query = "SELECT total_numerator, total_denominator, ind.summarize_den " +
                    " FROM indicators ind " +
                    " WHERE ind.module = @module AND ind.indicator_number = @ind";


                SqlCommand cmd = new SqlCommand(query, OTMConn) { CommandTimeout = global.options.QueryShortTimeout };
                // A null module is sent as DBNull.
                cmd.Parameters.Add(new SqlParameter("@module", SqlDbType.VarChar)).Value = (object)module ?? DBNull.Value;
                cmd.Parameters.Add(new SqlParameter("@ind", SqlDbType.SmallInt)).Value = indicatorNumber;
                dr = cmd.ExecuteReader();
                dr.Read();
                int numerator = (dr["total_numerator"] == System.DBNull.Value ? 0 : (int)dr["total_numerator"]);
                int denominator = (dr["total_denominator"] == System.DBNull.Value ? 0 : (int)dr["total_denominator"]);
                bool hasDenominator = dr["summarize_den"].ToString() == "Y";
                
                SPIndicator indicator = new SPIndicator(module, indicatorNumber, setType, (string)this.SelectIndicator.SelectedItem, numerator, denominator, hasDenominator);
                Indicators.Add(indicator);
                indicator.targetProb.LostFocus += new EventHandler(targetProb_LostFocus);
                indicator.targetCount.LostFocus += new EventHandler(targetCount_LostFocus);
                indicator.removeButton.Click += new EventHandler(removeButton_Click);

                dr.Close();
                LayoutIndicators();
                TallyCases();
                indicator.targetProb.Focus();
            }
            catch(SqlException exc)
            {
                global.Logger.ShowError(exc);
            }
            catch(Exception exc)
            {
                global.Logger.ShowError(exc);
            }
            finally
            {
                if (OTMConn != null && OTMConn.State == ConnectionState.Open)
                    OTMConn.Close();
            }


        }

        /// <summary>
        /// Finds the row whose Remove button raised the click, by reference. It takes the row out
        /// of Indicators before disposing its controls, then retallies and relays out so the rows
        /// below move up.
        /// </summary>
        private void removeButton_Click(object sender, EventArgs e)
        {
            try
            {
                Button b = (Button)sender;
                SPIndicator indicator = null;
                foreach (SPIndicator i in this.Indicators)
                {
                    if (i.removeButton == b)
                    {
                        indicator = i;
                    }
                }

                if (indicator == null) throw new Exception("Indicator not found");
                this.Indicators.Remove(indicator);
                indicator.Dispose();
                TallyCases();
                this.LayoutIndicators();
            }
            catch (Exception ex)
            {
                global.Logger.ShowError(ex);
            }
        }

        /// <summary>
        /// Takes the typed count for the row that lost focus. Text that is not a number, or is
        /// negative, restores the previous count, and a count above the available cases is lowered
        /// to that number. The percentage is recomputed as 100 × count / available only when the
        /// count differs from the one the current percentage already gives. Example: with 7
        /// available at 50%, the implied count is 4, so leaving 4 in place keeps 50 rather than
        /// 57.14. The typed count is stored as is rather than recomputed through SetProb.
        /// </summary>
        private void targetCount_LostFocus(object sender, EventArgs e)
        {
            try
            {
                TextBox t = (TextBox)sender;
                SPIndicator indicator = null;
                foreach (SPIndicator i in this.Indicators)
                {
                    if (i.targetCount == t)
                    {
                        indicator = i;
                    }
                }

                if (indicator == null) throw new Exception("Indicator not found");

                    int wanted = -1;
                    if (!int.TryParse(t.Text, out wanted))
                    {
                        wanted = -1;
                    }
                    global.Logger.iAmAt(" now count = " + wanted + ",  avail = " + indicator.availCases);
                    if (wanted < 0)
                    {
                        t.Text = indicator.expectedCount.ToString();
                    }
                    else
                    {
                        if (wanted > indicator.availCases)
                        {
                            wanted = indicator.availCases;
                            t.Text = wanted.ToString();
                        }
                        if (getCountFrom(indicator.availCases, indicator.probability) != wanted)
                        {
                            // set probability to achieve new count
                            float prob = 0;
                            // With no available cases the percentage stays 0, so there is no
                            // division by zero.
                            if (indicator.availCases > 0) prob = 100f * wanted / indicator.availCases;
                            indicator.probability = prob;
                            indicator.expectedCount = wanted;

                            indicator.targetCount.Text = wanted.ToString();
                            indicator.targetProb.Text = indicator.probability.ToString();
                        }
                    }


                    TallyCases();
            }
            catch(Exception ex)
            {
                global.Logger.ShowError(ex);
            }

        }

        /// <summary>
        /// Uses the same formula as SetProb. Convert.ToInt32 rounds halves to even, so 2.5 becomes
        /// 2 and 3.5 becomes 4.
        /// </summary>
        private int getCountFrom(int avail, float prob)
        {
            return System.Convert.ToInt32((prob / 100) * avail);
        }

        /// <summary>
        /// Takes the typed percentage for the row that lost focus. Text that cannot be parsed, or
        /// lies outside 0 to 100, restores the previous value; otherwise the count is recomputed
        /// from it. The typed text is left as entered rather than reformatted.
        /// </summary>
        private void targetProb_LostFocus(object sender, EventArgs e)
        {
            try
            {
                TextBox t = (TextBox)sender;
                SPIndicator indicator = null;
                foreach(SPIndicator i in this.Indicators)
                {
                    if (i.targetProb == t)
                    {
                        indicator = i;
                    }
                }

                if (indicator == null) throw new Exception("Indicator not found");

                float prob = -1;
                try
                {
                    prob = float.Parse(t.Text);
                }
                catch (Exception) { prob = -1; }
                if (prob < 0 || prob > 100)
                {
                    indicator.targetProb.Text = indicator.probability.ToString();
                }
                else
                {
                    indicator.probability = prob;
                    indicator.expectedCount = getCountFrom(indicator.availCases, prob);
                    indicator.targetCount.Text = indicator.expectedCount.ToString();
                }
                TallyCases();

            }
            catch(Exception ex)
            {
                global.Logger.ShowError(ex);
            }
        }

        /// <summary>
        /// Sums the unrounded expected cases and rounds only once, so TotalCases can differ from
        /// the sum of the row counts. For example, three rows of 1.5 show 2 each (6 in all), but
        /// the total is 4.5, which rounds to 4. It then re-checks the Adjust button.
        /// </summary>
        private void TallyCases()
        {
            float cases = 0;
            float avail = 0;


            foreach(SPIndicator i in Indicators)
            {
                cases += ((i.availCases * i.probability) / 100);
                avail += i.availCases;
            }
            this.TotalCases = Convert.ToInt32(cases);
            this.TotalAvailCases = Convert.ToInt32(avail);
            this.ShowTotalCases.Text = this.TotalCases.ToString();
            this.ShowTotalAvail.Text = this.TotalAvailCases.ToString();
            this.DesiredCases_TextChanged(null, null);
        }

        /// <summary>
        /// Replaces the stored setup: it deletes every sample_indicators row, then inserts one row
        /// per entry in Indicators. One command is reused, with only its parameter values changed
        /// on each pass. Errors are shown and logged rather than thrown to the wizard.
        /// </summary>
        public override void CompleteScreen()
        {
            SqlConnection OTMConn = null;
            SqlCommand cmd = null;
            string query = null;
            try
            {
                OTMConn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));

                OTMConn.Open();
                // insert new indicators into the database

                // first, delete all existing indicators
                query = "DELETE sample_indicators";
                cmd = new SqlCommand(query, OTMConn);
                cmd.CommandTimeout = global.options.QueryLongTimeout;

                cmd.ExecuteNonQuery();

                
                

                query = "INSERT INTO sample_indicators (module, indicator_number, sample_type, sampling_probability) VALUES (@mod, @ind, @sample, @prob)";
                // The declared sizes limit the module to 3 characters and the set name to 20.
                SqlParameter Pmod = new SqlParameter("@mod", SqlDbType.VarChar, 3);
                SqlParameter Pind = new SqlParameter("@ind", SqlDbType.SmallInt);
                SqlParameter Psample = new SqlParameter("@sample", SqlDbType.VarChar, 20);
                SqlParameter Pprob = new SqlParameter("@prob", SqlDbType.Float);


                cmd = new SqlCommand(query, OTMConn);
                cmd.CommandTimeout = global.options.QueryShortTimeout;
                cmd.Parameters.Add(Pmod);
                cmd.Parameters.Add(Pind);
                cmd.Parameters.Add(Psample);
                cmd.Parameters.Add(Pprob);

                foreach (SPIndicator i in this.Indicators)
                {
                    Pmod.Value = i.module;
                    Pind.Value = i.indicatorNumber;
                    Psample.Value = i.sampleSet;
                    // A percentage outside 0 to 100 is reported and then saved as the nearest
                    // bound.
                    if(i.probability < 0 || i.probability > 100)
                    {
                        global.Logger.ShowError("Error - Invalid probability for " + i.module + i.indicatorNumber + ": " + i.probability);
                        i.probability = (i.probability < 0) ? (0) : (100);
                    }
                    Pprob.Value = i.probability;
                    cmd.ExecuteNonQuery();
                }



            }
            catch (SqlException exc)
            {
                global.Logger.ShowQuery("Saving sample parameters", query);
                global.Logger.ShowError(exc);
            }
            catch (Exception exc)
            {
                global.Logger.ShowError(exc);
            }
            finally
            {
                if (OTMConn != null && OTMConn.State == ConnectionState.Open)
                    OTMConn.Close();
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed designer components are released here; the base class handles the rest.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
		#endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TitleLabel = new System.Windows.Forms.Label();
            this.HeadingIndicator = new System.Windows.Forms.Label();
            this.HeadingSampleSet = new System.Windows.Forms.Label();
            this.HeadingProb = new System.Windows.Forms.Label();
            this.HeadingObserved = new System.Windows.Forms.Label();
            this.HeadingCases = new System.Windows.Forms.Label();
            this.IndicatorListPanel = new System.Windows.Forms.Panel();
            this.CancelInd = new System.Windows.Forms.Button();
            this.SelectSet = new System.Windows.Forms.ComboBox();
            this.SelectIndicator = new System.Windows.Forms.ComboBox();
            this.SelectModule = new System.Windows.Forms.ComboBox();
            this.AddIndicatorButton = new System.Windows.Forms.Button();
            this.LabelTotalCases = new System.Windows.Forms.Label();
            this.ShowTotalCases = new System.Windows.Forms.Label();
            this.LabelDesiredCass = new System.Windows.Forms.Label();
            this.DesiredCases = new System.Windows.Forms.TextBox();
            this.AdjustProbabilties = new System.Windows.Forms.Button();
            this.LabelTheWordOf = new System.Windows.Forms.Label();
            this.LabelTheWordAvail = new System.Windows.Forms.Label();
            this.ShowTotalAvail = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.IndicatorListPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(152, 496);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.ShowTotalAvail);
            this.WorkArea.Controls.Add(this.LabelTheWordAvail);
            this.WorkArea.Controls.Add(this.LabelTheWordOf);
            this.WorkArea.Controls.Add(this.AdjustProbabilties);
            this.WorkArea.Controls.Add(this.DesiredCases);
            this.WorkArea.Controls.Add(this.LabelDesiredCass);
            this.WorkArea.Controls.Add(this.ShowTotalCases);
            this.WorkArea.Controls.Add(this.LabelTotalCases);
            this.WorkArea.Controls.Add(this.HeadingCases);
            this.WorkArea.Controls.Add(this.HeadingObserved);
            this.WorkArea.Controls.Add(this.IndicatorListPanel);
            this.WorkArea.Controls.Add(this.HeadingProb);
            this.WorkArea.Controls.Add(this.HeadingSampleSet);
            this.WorkArea.Controls.Add(this.HeadingIndicator);
            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.Location = new System.Drawing.Point(150, 46);
            this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
            this.WorkArea.Size = new System.Drawing.Size(646, 498);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 544);
            this.Buttons.Size = new System.Drawing.Size(796, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(796, 46);
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.Location = new System.Drawing.Point(123, 12);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(356, 20);
            this.TitleLabel.TabIndex = 0;
            this.TitleLabel.Text = "Select Indicators and Sampling Parameters";
            // 
            // HeadingIndicator
            // 
            this.HeadingIndicator.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingIndicator.Location = new System.Drawing.Point(7, 90);
            this.HeadingIndicator.Name = "HeadingIndicator";
            this.HeadingIndicator.Size = new System.Drawing.Size(168, 21);
            this.HeadingIndicator.TabIndex = 1;
            this.HeadingIndicator.Text = "Indicator";
            // 
            // HeadingSampleSet
            // 
            this.HeadingSampleSet.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingSampleSet.Location = new System.Drawing.Point(305, 90);
            this.HeadingSampleSet.Name = "HeadingSampleSet";
            this.HeadingSampleSet.Size = new System.Drawing.Size(104, 23);
            this.HeadingSampleSet.TabIndex = 2;
            this.HeadingSampleSet.Text = "Sample Set";
            // 
            // HeadingProb
            // 
            this.HeadingProb.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingProb.Location = new System.Drawing.Point(415, 74);
            this.HeadingProb.Name = "HeadingProb";
            this.HeadingProb.Size = new System.Drawing.Size(91, 39);
            this.HeadingProb.TabIndex = 5;
            this.HeadingProb.Text = "Sampling Probability";
            // 
            // HeadingObserved
            // 
            this.HeadingObserved.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingObserved.Location = new System.Drawing.Point(181, 74);
            this.HeadingObserved.Name = "HeadingObserved";
            this.HeadingObserved.Size = new System.Drawing.Size(103, 39);
            this.HeadingObserved.TabIndex = 6;
            this.HeadingObserved.Text = "Numerator / Denominator";
            // 
            // HeadingCases
            // 
            this.HeadingCases.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeadingCases.Location = new System.Drawing.Point(504, 74);
            this.HeadingCases.Name = "HeadingCases";
            this.HeadingCases.Size = new System.Drawing.Size(91, 37);
            this.HeadingCases.TabIndex = 7;
            this.HeadingCases.Text = "Approx. Cases";
            // 
            // IndicatorListPanel
            // 
            this.IndicatorListPanel.AutoScroll = true;
            this.IndicatorListPanel.Controls.Add(this.CancelInd);
            this.IndicatorListPanel.Controls.Add(this.SelectSet);
            this.IndicatorListPanel.Controls.Add(this.SelectIndicator);
            this.IndicatorListPanel.Controls.Add(this.SelectModule);
            this.IndicatorListPanel.Controls.Add(this.AddIndicatorButton);
            this.IndicatorListPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IndicatorListPanel.Location = new System.Drawing.Point(0, 116);
            this.IndicatorListPanel.Name = "IndicatorListPanel";
            this.IndicatorListPanel.Size = new System.Drawing.Size(645, 274);
            this.IndicatorListPanel.TabIndex = 8;
            // 
            // CancelInd
            // 
            this.CancelInd.Location = new System.Drawing.Point(547, 12);
            this.CancelInd.Name = "CancelInd";
            this.CancelInd.Size = new System.Drawing.Size(60, 23);
            this.CancelInd.TabIndex = 4;
            this.CancelInd.Text = "Cancel";
            this.CancelInd.UseVisualStyleBackColor = true;
            this.CancelInd.Visible = false;
            this.CancelInd.Click += new System.EventHandler(this.CancelInd_Click);
            // 
            // SelectSet
            // 
            this.SelectSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SelectSet.Enabled = false;
            this.SelectSet.FormattingEnabled = true;
            this.SelectSet.Location = new System.Drawing.Point(332, 12);
            this.SelectSet.Name = "SelectSet";
            this.SelectSet.Size = new System.Drawing.Size(197, 24);
            this.SelectSet.TabIndex = 3;
            this.SelectSet.Visible = false;
            this.SelectSet.SelectedIndexChanged += new System.EventHandler(this.SelectSet_SelectedIndexChanged);
            // 
            // SelectIndicator
            // 
            this.SelectIndicator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SelectIndicator.Enabled = false;
            this.SelectIndicator.FormattingEnabled = true;
            this.SelectIndicator.Location = new System.Drawing.Point(70, 13);
            this.SelectIndicator.Name = "SelectIndicator";
            this.SelectIndicator.Size = new System.Drawing.Size(256, 24);
            this.SelectIndicator.TabIndex = 2;
            this.SelectIndicator.Visible = false;
            this.SelectIndicator.SelectedIndexChanged += new System.EventHandler(this.SelectIndicator_SelectedIndexChanged);
            // 
            // SelectModule
            // 
            this.SelectModule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SelectModule.FormattingEnabled = true;
            this.SelectModule.Location = new System.Drawing.Point(10, 12);
            this.SelectModule.Name = "SelectModule";
            this.SelectModule.Size = new System.Drawing.Size(52, 24);
            this.SelectModule.TabIndex = 1;
            this.SelectModule.Visible = false;
            this.SelectModule.SelectedIndexChanged += new System.EventHandler(this.SelectModule_SelectedIndexChanged);
            // 
            // AddIndicatorButton
            // 
            this.AddIndicatorButton.Location = new System.Drawing.Point(10, 13);
            this.AddIndicatorButton.Name = "AddIndicatorButton";
            this.AddIndicatorButton.Size = new System.Drawing.Size(135, 23);
            this.AddIndicatorButton.TabIndex = 0;
            this.AddIndicatorButton.Text = "Add Indicator";
            this.AddIndicatorButton.UseVisualStyleBackColor = true;
            this.AddIndicatorButton.Click += new System.EventHandler(this.AddIndicatorButton_Click);
            // 
            // LabelTotalCases
            // 
            this.LabelTotalCases.AutoSize = true;
            this.LabelTotalCases.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelTotalCases.Location = new System.Drawing.Point(7, 405);
            this.LabelTotalCases.Name = "LabelTotalCases";
            this.LabelTotalCases.Size = new System.Drawing.Size(349, 16);
            this.LabelTotalCases.TabIndex = 9;
            this.LabelTotalCases.Text = "Estimated Total Number of Cases to be Selected:";
            // 
            // ShowTotalCases
            // 
            this.ShowTotalCases.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowTotalCases.Location = new System.Drawing.Point(359, 405);
            this.ShowTotalCases.Name = "ShowTotalCases";
            this.ShowTotalCases.Size = new System.Drawing.Size(59, 23);
            this.ShowTotalCases.TabIndex = 10;
            this.ShowTotalCases.Text = "----";
            // 
            // LabelDesiredCass
            // 
            this.LabelDesiredCass.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelDesiredCass.Location = new System.Drawing.Point(7, 452);
            this.LabelDesiredCass.Name = "LabelDesiredCass";
            this.LabelDesiredCass.Size = new System.Drawing.Size(195, 23);
            this.LabelDesiredCass.TabIndex = 11;
            this.LabelDesiredCass.Text = "Desired Number of Cases:";
            // 
            // DesiredCases
            // 
            this.DesiredCases.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DesiredCases.Location = new System.Drawing.Point(226, 451);
            this.DesiredCases.Name = "DesiredCases";
            this.DesiredCases.Size = new System.Drawing.Size(100, 22);
            this.DesiredCases.TabIndex = 12;
            this.DesiredCases.TextChanged += new System.EventHandler(this.DesiredCases_TextChanged);
            // 
            // AdjustProbabilties
            // 
            this.AdjustProbabilties.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AdjustProbabilties.Location = new System.Drawing.Point(353, 449);
            this.AdjustProbabilties.Name = "AdjustProbabilties";
            this.AdjustProbabilties.Size = new System.Drawing.Size(176, 23);
            this.AdjustProbabilties.TabIndex = 13;
            this.AdjustProbabilties.Text = "Adjust Probabilities";
            this.AdjustProbabilties.UseVisualStyleBackColor = true;
            this.AdjustProbabilties.Click += new System.EventHandler(this.AdjustProbabilties_Click);
            // 
            // LabelTheWordOf
            // 
            this.LabelTheWordOf.AutoSize = true;
            this.LabelTheWordOf.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelTheWordOf.Location = new System.Drawing.Point(433, 405);
            this.LabelTheWordOf.Name = "LabelTheWordOf";
            this.LabelTheWordOf.Size = new System.Drawing.Size(21, 16);
            this.LabelTheWordOf.TabIndex = 14;
            this.LabelTheWordOf.Text = "of";
            // 
            // LabelTheWordAvail
            // 
            this.LabelTheWordAvail.AutoSize = true;
            this.LabelTheWordAvail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelTheWordAvail.Location = new System.Drawing.Point(555, 405);
            this.LabelTheWordAvail.Name = "LabelTheWordAvail";
            this.LabelTheWordAvail.Size = new System.Drawing.Size(74, 16);
            this.LabelTheWordAvail.TabIndex = 15;
            this.LabelTheWordAvail.Text = "Available";
            // 
            // ShowTotalAvail
            // 
            this.ShowTotalAvail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowTotalAvail.Location = new System.Drawing.Point(490, 405);
            this.ShowTotalAvail.Name = "ShowTotalAvail";
            this.ShowTotalAvail.Size = new System.Drawing.Size(59, 23);
            this.ShowTotalAvail.TabIndex = 16;
            this.ShowTotalAvail.Text = "----";
            // 
            // WSampleParameters
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(796, 576);
            this.Name = "WSampleParameters";
            this.Text = "Select Sampling Parameters";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.IndicatorListPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
