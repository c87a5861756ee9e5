/*
 * Shows one year's discharge quarters from lookup_year_quarter as checkboxes inside a group box
 * and writes the user's choices back to that table. The constructor needs an open connection
 * because it builds all controls at once through GetQuarters. For area targets it also adds
 * numerator and denominator labels and a combo box of population years read from lookup_area_year.
 * CheckBoxToQuarter, filled while building and read by SaveSelections, is the state the two steps
 * share. SaveSelections stores each quarter's checked state and, for area targets, one population
 * multiplier and census year for every quarter row of the year.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Drawing;
using QUALANIX;

namespace QUALANIX
{
    /// <summary>
    /// Summary description for SQYearSelectorBox.
    /// </summary>
    public class SQYearSelectorBox : GroupBox
    {
        private static Size checkBoxSize = new Size(300, 18);
        private static Size denominatorSelectorSize = new Size(320, 18);
        private static Size denominatorLabelSize = new Size(100, 18);
        private static int denominatorLabelIndent = 10;
        private static int checkBoxIndent = 20;
        /// <summary>
        /// Width that fits the denominator label, the combo box and an indent on each side: 320 +
        /// 100 + 10 * 2 = 440 pixels.
        /// </summary>
        private static int totalWidth = denominatorSelectorSize.Width +
          denominatorLabelSize.Width +
          denominatorLabelIndent * 2;
        private static int startY = 15;
        private static int itemSpacing = 5;

        public System.Windows.Forms.ComboBox denominatorSelector;
        private const string nullval = "null";
        private Target myTarget;
        /// <summary>
        /// When true, each quarter checkbox is created checked and disabled, so the lone quarter
        /// cannot be left out.
        /// </summary>
        private bool thereIsOnlyOneYearQuarter;

        public Hashtable YearCheckBoxToArrayOfQuarters = new Hashtable();
        public Hashtable CheckBoxToQuarter = new Hashtable();
        public Hashtable QuarterCbToYearCb = new Hashtable();

        /// <summary>
        /// One entry in the denominator combo box, which shows the text returned by ToString. A
        /// negative year marks the "None" entry, which has no denominator. When annualize is set,
        /// SaveSelections scales the population by the share of quarters selected.
        /// </summary>
        private class DenominatorSelection
        {
            public int year;
            public bool noDenominator;
            public bool annualize;
            private string description;

            public DenominatorSelection(int year, bool annualize, string description)
            {
                this.year = year;
                this.noDenominator = (year < 0);
                this.annualize = annualize;
                this.description = description;
            }

            public override string ToString()
            {
                return (description);
            }
        }

        private short myYear = DQuarter.NULLYEAR;
        /// <summary>
        /// A null year becomes -1, which is shown as the missing-year group and is also the value
        /// matched against ISNULL(year, -1) in the quarter query. Building the box runs database
        /// queries, so conn must already be open.
        /// </summary>
        public SQYearSelectorBox(object year, bool onlyOneYearQuarter, Target target, SqlConnection conn)
        {

            // The cast unboxes, so a non-null year must be a boxed short or this throws
            // InvalidCastException.
            myYear = (year == null)? DQuarter.NULLYEAR : (short) year;
            myTarget = target;
            thereIsOnlyOneYearQuarter = onlyOneYearQuarter;

            // Years from 1951 to 2099 get a plain title, and any other value is shown in quotes.
            if (myYear == DQuarter.NULLYEAR)
            {
                Text = "Discharges With Missing Year";
            }
            else if (myYear > 1950 && myYear < 2100)
            {
                Text = "Discharges from " + year.ToString() + "  ";
            }
            else
            {
                Text = "Discharges from the year \"" + myYear + "\"  ";
            }
            Font = new Font(Font, FontStyle.Bold);
            // Runs the quarter and population-year queries right away, which is why conn must be
            // open.
            GetQuarters(conn);
        }

        private void GetQuarters(SqlConnection conn)
        {
            SqlDataReader reader = null;

            string query = "Not assigned";


            try
            {
                // The selection column depends on the global target, so provider and area runs
                // keep separate quarter choices in the same table.
                string selectionField = (Target.Provider == global.Target ? "is_selected_provider" : "is_selected_area");

                // The ISNULL mapping lets the NULLYEAR value, passed as a parameter, select the
                // rows whose year is null.
                query = "SELECT yq.dqtr, yq.num_rows, " + selectionField + " FROM lookup_year_quarter yq  WHERE ISNULL(yq.year, -1) = @MY_YEAR order by dqtr";

                SqlCommand comm = new SqlCommand(query, conn);
                comm.Parameters.AddWithValue("@MY_YEAR", myYear);
                comm.CommandTimeout = global.options.QueryShortTimeout;
                reader = comm.ExecuteReader();

                // Quarter checkboxes stack downward from (20, 15) inside the group box.
                Point pQ = new Point(checkBoxIndent, startY);
                Font qFont = new Font(Font, FontStyle.Regular);

                while (reader.Read())
                {
                    DQuarter dQuarter = new DQuarter(myYear,
                      reader["dqtr"],
                      (int)reader["num_rows"]);

                    CheckBox quarterCB = new CheckBox();
                    if (thereIsOnlyOneYearQuarter)
                    {
                        quarterCB.Checked = true;
                        quarterCB.Enabled = false;
                    }
                    else
                    {
                        // Only the stored value "Y" checks the box. A database NULL in this column
                        // makes the string cast throw, which lands in the general catch below and
                        // leaves the layout unfinished.
                        quarterCB.Checked = ((string)reader[selectionField]) == "Y";
                    }

                    // The quarter numbered 0 gets a fixed label, and the others use DQuarter's own
                    // text.
                    quarterCB.Text = (dQuarter.dqtr == 0)
                      ? "Missing Quarter"
                      : dQuarter.ToString();

                    quarterCB.Size = checkBoxSize;
                    quarterCB.Font = qFont;
                    quarterCB.Location = pQ;
                    // Each row advances by the checkbox height plus spacing, 18 + 5 = 23 pixels,
                    // so three quarters leave pQ.Y at 15 + 3 * 23 = 84.
                    pQ.Y += quarterCB.Height + itemSpacing;

                    // Setting Parent adds the checkbox to this group box's controls.
                    quarterCB.Parent = this;
                    // The map from checkbox to DQuarter is what SaveSelections later walks to
                    // write each quarter.
                    CheckBoxToQuarter.Add(quarterCB, dQuarter);
                }
                reader.Close();

                // A provider box ends at the last checkbox. An area box is sized after the
                // denominator controls are added below.
                if (myTarget == Target.Provider)
                {
                    Size = new Size(totalWidth, pQ.Y);
                }

                // now we need the years of the available denominator options.
                query = "SELECT year FROM lookup_area_year ORDER BY year DESC";
                SqlCommand yearComm = new SqlCommand(query, conn);
                yearComm.CommandTimeout = global.options.QueryShortTimeout;
                reader = yearComm.ExecuteReader();
                ArrayList availableYears = new ArrayList();
                bool selectedYearFoundInAreaYear = false;
                while (reader.Read())
                {
                    // The column is read as a short and widened to int for comparison with myYear.
                    int year = (short)reader["year"];
                    availableYears.Add(year);
                    if (year == myYear)
                    {
                        // Records whether population data exists for this box's own year, which
                        // decides whether same-year denominator options are offered.
                        selectedYearFoundInAreaYear = true;
                    }
                }
                reader.Close();

                // Clearing the reference keeps the finally block from acting on a reader that is
                // already closed.
                reader = null;
                if (myTarget == Target.Area)
                {
                    //
                    // ****** THIS IS AN AREA SELECTION ******
                    //
                    pQ.Y = pQ.Y + 10;
                    // The numerator line sits 10 pixels below the last quarter checkbox.
                    Label numLabel = new Label();
                    numLabel.Location = pQ;
                    numLabel.Size = new Size(300, 15);
                    numLabel.Font = qFont;
                    numLabel.Text = "Numerator  =  Count of Flagged " +
                      myYear + " Discharges";
                    pQ.Y = pQ.Y + numLabel.Size.Height + 5;
                    numLabel.Parent = this;

                    Label denominatorLabel = new Label();
                    denominatorLabel.Location = pQ;
                    denominatorLabel.Text = "Denominator  = ";
                    denominatorLabel.Font = qFont;
                    denominatorLabel.AutoSize = true;
                    pQ.Y = pQ.Y + denominatorLabel.Size.Height + 5;
                    denominatorLabel.Parent = this;

                    Point pKK;
                    // Places the combo box 5 pixels right of the auto-sized label and 3 pixels
                    // higher, so the two texts line up.
                    pKK = new Point(denominatorLabel.Location.X + denominatorLabel.Size.Width + 5, denominatorLabel.Location.Y - 3);
                    denominatorSelector = new ComboBox();
                    denominatorSelector.Size = denominatorSelectorSize;
                    denominatorSelector.Location = pKK;
                    denominatorSelector.Font = qFont;
                    denominatorSelector.Parent = this;
                    denominatorSelector.DropDownStyle = ComboBoxStyle.DropDownList;

                    // now add the Denominator options:
                    if (selectedYearFoundInAreaYear)
                    {
                        // Same-year options go first, and only when that year has population data.
                        // They come as plain and annualized.
                        denominatorSelector.Items.Add(
                          new DenominatorSelection(myYear,
                          false,
                          "County population(s) from " + myYear));
                        denominatorSelector.Items.Add(
                          new DenominatorSelection(myYear,
                          true,
                          "Adjusted " + myYear +
                          " population (annulize rates for selected quarters)"));
                    }

                    // The "None" entry uses year -1, which DenominatorSelection turns into
                    // noDenominator.
                    denominatorSelector.Items.Add(
                      new DenominatorSelection(-1,
                      false,
                      "None. (Do not stratify by year)"));

                    // Selects the first entry, which is the same-year population when present and
                    // otherwise "None". SaveSelections relies on some item being selected.
                    denominatorSelector.SelectedIndex = 0;


                    // Other years are added in the descending order of the query, all plain
                    // options first and then all annualized ones.
                    foreach (int year in availableYears)
                    {
                        if (year != myYear)
                        {
                            denominatorSelector.Items.Add(
                              new DenominatorSelection(year,
                              false,
                              "Population from " + year + "  (a different year)"));
                        }
                    }

                    foreach (int year in availableYears)
                    {
                        if (year != myYear)
                        {
                            denominatorSelector.Items.Add(
                              new DenominatorSelection(year,
                              true,
                              "Adjusted " + year +
                              " population (annualize rates for selected quarters)"));
                        }
                    }

                    // Height ends one spacing below the last label.
                    int ht = pQ.Y + itemSpacing;
                    Size = new Size(totalWidth, ht);

                }


                return;

            }
            catch (SqlException sqle)
            {
                // Errors are reported and the box keeps whatever controls were already built. The
                // constructor still completes.
                global.Logger.ShowSQLError(query, sqle);
                global.Logger.ShowError(sqle);
                return;
            }
            catch (Exception e)
            {
                global.Logger.ShowQuery("Get year and quarter info", query);
                global.Logger.ShowError(e);
                return;
            }
            finally
            {
                // Closes a reader left open when an exception interrupted either query.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// For now, just returns the year as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return (myYear.ToString());

        }

        /// <summary>
        /// Writes each checkbox's state to its quarter row and, for area targets, the chosen
        /// denominator. Returns the number of checked quarters, or 0 if any exception occurs;
        /// updates already sent before the exception are not undone.
        /// </summary>
        public int SaveSelections(SqlConnection conn)
        {
            SqlCommand update = null;
            string query = null;
            int numselected = 0;

            try
            {

                SqlParameter qparm = new SqlParameter("@qq", SqlDbType.TinyInt);
                SqlParameter spSelected = new SqlParameter("@sel", SqlDbType.Char);
                query = "UPDATE lookup_year_quarter SET ";
                if (QUALANIX.global.Target == Target.Provider)
                {
                    query = query + "is_selected_provider = @sel";
                }
                else
                {
                    query = query + "is_selected_area = @sel";
                }
                // Rows with a null dqtr match when the DQuarter carries NULLQTR, so the missing
                // quarter can be updated too.
                query = query + " WHERE ISNULL(dqtr, " + DQuarter.NULLQTR + ") = @qq";
                // A null year needs IS NULL, because "year = NULL" never matches in SQL.
                if (myYear == DQuarter.NULLYEAR)
                {
                    query += " AND year IS NULL";
                }
                else
                {
                    query += " AND year = " + myYear;
                }

                // One command is reused for every checkbox, and only the two parameter values
                // change between executions.
                update = new SqlCommand(query, conn);
                update.CommandTimeout = global.options.QueryShortTimeout;
                update.Parameters.Add(qparm);
                update.Parameters.Add(spSelected);

                string quartersSelected = "";
                string quartersUnselected = "";
                int numUnselected = 0;
                // Hashtable key order is not defined, so quarters may appear in the logged lists
                // in any order.
                foreach (CheckBox cb in CheckBoxToQuarter.Keys)
                {
                    DQuarter quarter = (DQuarter)CheckBoxToQuarter[cb];
                    if (cb.Checked)
                    {
                        spSelected.Value = "Y";
                        quartersSelected += (numselected > 0 ? ", " : "") + quarter.dqtr;
                        numselected++;
                    }
                    else
                    {
                        spSelected.Value = "N";
                        quartersUnselected += (numUnselected > 0 ? ", " : "") + quarter.dqtr;
                        numUnselected++;
                    }
                    qparm.Value = quarter.dqtr;
                    int updated = update.ExecuteNonQuery();
                    // Each year and quarter pair should match exactly one row. Any other count is
                    // reported, and the loop goes on with the next quarter.
                    if (updated != 1)
                    {
                        global.Logger.ShowError("Error - updated " + updated + " for " +
                          quarter.year + "/" + quarter.dqtr);
                    }
                }
                // Any year of 0 or below, including NULLYEAR, is logged as "Missing Year".
                global.Logger.Log(((myYear > 0) ? ("Year " + myYear) : "Missing Year") +
                    " -- Selected Quarters: " + quartersSelected +
                    ". Not Selected Quarters: " + quartersUnselected);

                // The denominator is saved only for area targets. denominatorSelector exists only
                // when the box was built for Target.Area.
                if (Target.Area == global.Target)
                {
                    SqlParameter scale = new SqlParameter("@scale", SqlDbType.Float);
                    SqlParameter census_pop_year = new SqlParameter("@census", SqlDbType.SmallInt);

                    query = "UPDATE lookup_year_quarter SET "
                      + "population_multiplier = @scale, "
                      + "census_pop_year = @census ";
                    if (myYear == DQuarter.NULLYEAR)
                    {
                        query += " WHERE year IS NULL";
                    }
                    else
                    {
                        query += " WHERE  year = " + myYear;
                    }

                    update = new SqlCommand(query, conn);
                    update.CommandTimeout = global.options.QueryShortTimeout;
                    update.Parameters.Add(scale);
                    update.Parameters.Add(census_pop_year);

                    DenominatorSelection denomSelection = (DenominatorSelection)denominatorSelector.SelectedItem;

                    // With no denominator, the census year becomes NULL and the multiplier 0.
                    if (denomSelection.noDenominator)
                    {
                        census_pop_year.Value = DBNull.Value;
                        scale.Value = (double)0;
                    }
                    else
                    {
                        census_pop_year.Value = denomSelection.year;
                        if (denomSelection.annualize)
                        {
                            // calculate the scale factor (num_of_quarters_selected / 4)
                            scale.Value = (double)(numselected / 4.0);
                        }
                        else
                        {
                            scale.Value = (double)1;
                        }
                        global.Logger.iAmAt("For year " + myYear + ", scale = " + scale.Value.ToString());
                    }
                    // The same multiplier and census year go to every quarter row of the year,
                    // checked or not.
                    update.ExecuteNonQuery();
                }

                return (numselected);
            }
            catch (SqlException sqle)
            {
                global.Logger.ShowQuery("Saving quarter selection", query);
                global.Logger.ShowError("Error saving quarters: " + sqle.Message);
                return 0;
            }
            catch (Exception e)
            {
                global.Logger.ShowError(e);
                return (0);
            }
        }

        /// <summary>
        /// Casts obj to DenominatorSelection and returns it as object. A non-matching object throws
        /// InvalidCastException.
        /// </summary>
        public object DenominatorItem(Object obj)
        {
            return (DenominatorSelection)obj;
        }

    }
}
