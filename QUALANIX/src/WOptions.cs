/*
 * Lets the user change the reporting options on one wizard screen. The constructor builds the
 * controls, enables only the groups that fit global.Target and loads the current values.
 * CompleteScreen writes them back, skipping settings that belong to the other target, and then
 * saves and logs them. In ShowOptions each radio pair is set as complements, so exactly one of
 * each pair starts checked. Typed numbers pass through ParseInt, which keeps the previous option
 * value when the text is not a usable number.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// Wizard screen with the additional report options: the rates to calculate, confidence
    /// intervals, totals, cell suppression, rate scaling and precision, layout, title and, for area
    /// reports, the geography options. The controls start from global.options; CompleteScreen
    /// copies them back and saves them to qi_options.
    /// </summary>
    public class WOptions : GWizardScreen
    {
        /// <summary>
        /// Each is created in InitializeComponent, filled by ShowOptions and read back by
        /// CompleteScreen.
        /// </summary>
        public System.Windows.Forms.CheckBox ObservedRates;
        public System.Windows.Forms.CheckBox ExpectedRates;
        public System.Windows.Forms.CheckBox OE_Ratio;
        public System.Windows.Forms.CheckBox RefPopRate;
        public System.Windows.Forms.CheckBox RiskAdjustedRates;
        public System.Windows.Forms.CheckBox SmoothedRates;
        public System.Windows.Forms.CheckBox ReportConfidenceInterval;
        public System.Windows.Forms.RadioButton CI_90;
        public System.Windows.Forms.RadioButton CI_95;
        public System.Windows.Forms.CheckBox CalculateTotals;
        public System.Windows.Forms.CheckBox cbxUsePOA;
        public System.Windows.Forms.CheckBox CellSuppression;
        public System.Windows.Forms.TextBox NumCellsToSuppress;
        public System.Windows.Forms.RadioButton RatesRaw;
        public System.Windows.Forms.RadioButton RatesScaled;
        public System.Windows.Forms.ComboBox RatesPer;
        public System.Windows.Forms.ComboBox Decimals;
        public System.Windows.Forms.RadioButton IndicatorsInRows;
        public System.Windows.Forms.RadioButton IndicatorsInColumns;
        public System.Windows.Forms.CheckBox ExportTitle;
        public System.Windows.Forms.CheckBox IncludeIndicatorName;
        public System.Windows.Forms.TextBox Title;
        public System.Windows.Forms.RadioButton ShowFIPSCode;
        public System.Windows.Forms.RadioButton ShowFIPSName;
        public System.Windows.Forms.RadioButton UseCountyPopOnly;
        public System.Windows.Forms.RadioButton UseTotalPop;
        public System.Windows.Forms.CheckBox CalcRiskAdjustPovcat;

        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.Label ReportTitleLabel;
        private System.Windows.Forms.GroupBox RatesBox;
        private System.Windows.Forms.GroupBox ConfidenceBox;
        private System.Windows.Forms.GroupBox ScaleBox;
        private System.Windows.Forms.GroupBox LayoutBox;
        private System.Windows.Forms.GroupBox FipsBox;
        private System.Windows.Forms.GroupBox PopulationBox;

        public WOptions()
        {
            // Must run before the Enabled settings and ShowOptions, which use the controls it
            // creates.
            InitializeComponent();

            bool area = (global.Target == Target.Area);
            helpPage = area ? Help.Additional_Options_For_Data_Analysis : Help.Additional_Options_For_Data_Analysis_Provider_Report_Wizard;

            // The POA choice is for provider reports, the geography choices for area reports.
            cbxUsePOA.Enabled = !area;
            FipsBox.Enabled = area;
            PopulationBox.Enabled = area;
            // This check box sits directly on WorkArea, not inside PopulationBox, so disabling
            // that group does not reach it and it needs its own line.
            CalcRiskAdjustPovcat.Enabled = area;

            ShowOptions();
        }

        /// <summary>
        /// Sets the controls from global.options.
        /// </summary>
        private void ShowOptions()
        {
            Options o = global.options;
            ObservedRates.Checked = o.CalculateObservedRates;
            ExpectedRates.Checked = o.CalculateExpectedRates;
            OE_Ratio.Checked = o.CalculateOERatio;
            RefPopRate.Checked = o.CalculatePopRate;
            RiskAdjustedRates.Checked = o.CalculateRiskAdjustedRates;
            SmoothedRates.Checked = o.CalculateSmoothedRates;
            ReportConfidenceInterval.Checked = o.CalculateConfidenceInterval;
            // Any stored percent other than 90 shows as 95%, and CompleteScreen then saves it as
            // 95. For example, a stored 99 comes back as 95.
            CI_90.Checked = (o.ConfidenceIntervalPercent == 90);
            CI_95.Checked = !CI_90.Checked;
            CalculateTotals.Checked = o.CalculateTotals;
            cbxUsePOA.Checked = o.UsePOARateCalc;
            CellSuppression.Checked = o.ApplyCellSuppression;
            NumCellsToSuppress.Text = o.CellSuppressionSize.ToString();
            // A RatesPer of 1 or less means raw rates, and the scale box then shows 1000 as a
            // starting value. For example, a stored 0 shows Raw rates with 1000, and a stored
            // 100000 shows Rates per 100000.
            RatesRaw.Checked = (o.RatesPer <= 1);
            RatesScaled.Checked = !RatesRaw.Checked;
            RatesPer.Text = (o.RatesPer <= 1 ? 1000 : o.RatesPer).ToString();
            Decimals.Text = o.ReportPrecision.ToString();
            IndicatorsInColumns.Checked = o.ShowIndicatorsAsColumns;
            IndicatorsInRows.Checked = !o.ShowIndicatorsAsColumns;
            ExportTitle.Checked = o.IncludeHeaderInExportedFiles;
            IncludeIndicatorName.Checked = o.ShowIndicatorNames;
            // An empty or null title is replaced by a generated one, such as "Provider Report from
            // " plus the current time in US format. CompleteScreen saves whatever the box holds,
            // so an untouched generated title becomes the stored one.
            Title.Text = (o.ReportTitle == null || o.ReportTitle == "")
                ? ((global.Target == Target.Area) ? "Area" : "Provider") + " Report from " + DateTime.Now.ToString(CultureInfo.CreateSpecificCulture("en-US"))
                : o.ReportTitle;
            ShowFIPSName.Checked = o.ShowGeoNames;
            ShowFIPSCode.Checked = !o.ShowGeoNames;
            UseTotalPop.Checked = o.UseTotalPopulation;
            UseCountyPopOnly.Checked = !o.UseTotalPopulation;
            CalcRiskAdjustPovcat.Checked = o.UsePovcatRiskAdjustment;
        }

        /// <summary>
        /// Copies the controls to global.options and saves the reporting options. Numbers that do
        /// not parse keep the option's current value.
        /// </summary>
        public override void CompleteScreen()
        {
            Options o = global.options;
            o.CalculateObservedRates = ObservedRates.Checked;
            o.CalculateExpectedRates = ExpectedRates.Checked;
            o.CalculateOERatio = OE_Ratio.Checked;
            o.CalculatePopRate = RefPopRate.Checked;
            o.CalculateRiskAdjustedRates = RiskAdjustedRates.Checked;
            o.CalculateSmoothedRates = SmoothedRates.Checked;
            o.CalculateConfidenceInterval = ReportConfidenceInterval.Checked;
            o.ConfidenceIntervalPercent = CI_90.Checked ? 90 : 95;
            o.CalculateTotals = CalculateTotals.Checked;
            // Settings tied to controls disabled for this target are not written. A stored POA
            // choice therefore survives an area run, and the geography settings survive a provider
            // run.
            if (global.Target == Target.Provider)
            {
                o.UsePOARateCalc = cbxUsePOA.Checked;
            }
            o.ApplyCellSuppression = CellSuppression.Checked;
            o.CellSuppressionSize = ParseInt(NumCellsToSuppress.Text, o.CellSuppressionSize);
            // Raw rates store 1. Otherwise the typed scale goes through ParseInt, so an entry that
            // does not parse keeps the previous RatesPer.
            o.RatesPer = RatesRaw.Checked ? 1 : ParseInt(RatesPer.Text, o.RatesPer);
            // The combo box is editable, so any non-negative whole number that ParseInt accepts is
            // kept, not only the listed 0 to 8.
            o.ReportPrecision = ParseInt(Decimals.Text, o.ReportPrecision);
            o.ShowIndicatorsAsColumns = IndicatorsInColumns.Checked;
            o.IncludeHeaderInExportedFiles = ExportTitle.Checked;
            o.ShowIndicatorNames = IncludeIndicatorName.Checked;
            o.ReportTitle = Title.Text;
            if (global.Target == Target.Area)
            {
                o.ShowGeoNames = ShowFIPSName.Checked;
                o.UseTotalPopulation = UseTotalPop.Checked;
                o.UsePovcatRiskAdjustment = CalcRiskAdjustPovcat.Checked;
            }

            // Saving and logging come after every field is copied, so the database and the log
            // both get the final values.
            o.SaveReportingOptionsToDatabase();
            global.Logger.Log("Report options for \"" + o.ReportTitle + "\"");
            o.LogReportingOptions();
        }

        /// <summary>
        /// Trims the text, treats null as empty and parses it with the invariant culture, accepting
        /// only a whole number of zero or more. Anything else is logged and the current value is
        /// returned. For example, " 12 " gives 12, while "-3" parses but is rejected and "1,000"
        /// fails to parse, and both keep the current value.
        /// </summary>
        private static int ParseInt(string text, int current)
        {
            int value;
            if (Int32.TryParse((text ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value >= 0)
            {
                return value;
            }
            global.Logger.Log("Invalid number \"" + text + "\" in the report options, keeping " + current);
            return current;
        }

        /// <summary>
        /// Helpers for InitializeComponent. Each creates a control at the given position inside
        /// parent, and check and radio buttons get a 190 by 20 size that callers may change
        /// afterwards.
        /// </summary>
        private static CheckBox MakeCheckBox(Control parent, string text, int x, int y)
        {
            CheckBox cb = new CheckBox();
            cb.Text = text;
            cb.Location = new Point(x, y);
            cb.Size = new Size(190, 20);
            cb.Parent = parent;
            return cb;
        }

        private static RadioButton MakeRadioButton(Control parent, string text, int x, int y)
        {
            RadioButton rb = new RadioButton();
            rb.Text = text;
            rb.Location = new Point(x, y);
            rb.Size = new Size(190, 20);
            rb.Parent = parent;
            return rb;
        }

        private static GroupBox MakeGroupBox(Control parent, string text, int x, int y, int width, int height)
        {
            GroupBox box = new GroupBox();
            box.Text = text;
            box.Location = new Point(x, y);
            box.Size = new Size(width, height);
            box.Parent = parent;
            return box;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the layout in code. The two confidence-interval radio buttons get their own
        /// Panel, so they act as an exclusive pair apart from any other radio buttons in
        /// ConfidenceBox.
        /// </summary>
        private void InitializeComponent()
        {
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();

            this.TitleLabel = new System.Windows.Forms.Label();
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.Location = new System.Drawing.Point(180, 10);
            this.TitleLabel.Text = "Additional Options";
            this.TitleLabel.Parent = this.WorkArea;

            // rates
            this.RatesBox = MakeGroupBox(this.WorkArea, "Rates", 10, 40, 300, 185);
            this.ObservedRates = MakeCheckBox(this.RatesBox, "Observed rates", 10, 20);
            this.ExpectedRates = MakeCheckBox(this.RatesBox, "Expected rates", 10, 40);
            this.OE_Ratio = MakeCheckBox(this.RatesBox, "Observed/expected ratio", 10, 60);
            this.RefPopRate = MakeCheckBox(this.RatesBox, "Reference population rate", 10, 80);
            this.RiskAdjustedRates = MakeCheckBox(this.RatesBox, "Risk-adjusted rates", 10, 100);
            this.SmoothedRates = MakeCheckBox(this.RatesBox, "Smoothed rates", 10, 120);
            this.CalculateTotals = MakeCheckBox(this.RatesBox, "Calculate totals", 10, 140);
            this.cbxUsePOA = MakeCheckBox(this.RatesBox, "Use POA in rate calculation", 10, 160);

            // confidence intervals and cell suppression
            this.ConfidenceBox = MakeGroupBox(this.WorkArea, "Confidence Intervals and Suppression", 320, 40, 300, 120);
            this.ReportConfidenceInterval = MakeCheckBox(this.ConfidenceBox, "Report confidence intervals", 10, 20);
            Panel ciPanel = new Panel();
            ciPanel.Location = new Point(30, 40);
            ciPanel.Size = new Size(260, 22);
            ciPanel.Parent = this.ConfidenceBox;
            this.CI_90 = MakeRadioButton(ciPanel, "90%", 0, 0);
            this.CI_90.Size = new Size(60, 20);
            this.CI_95 = MakeRadioButton(ciPanel, "95%", 70, 0);
            this.CI_95.Size = new Size(60, 20);
            this.CellSuppression = MakeCheckBox(this.ConfidenceBox, "Suppress cells with fewer than", 10, 70);
            this.NumCellsToSuppress = new System.Windows.Forms.TextBox();
            this.NumCellsToSuppress.Location = new System.Drawing.Point(30, 92);
            this.NumCellsToSuppress.Size = new System.Drawing.Size(60, 20);
            this.NumCellsToSuppress.Parent = this.ConfidenceBox;

            // scaling and precision
            this.ScaleBox = MakeGroupBox(this.WorkArea, "Rate Scale and Precision", 320, 165, 300, 100);
            this.RatesRaw = MakeRadioButton(this.ScaleBox, "Raw rates", 10, 20);
            this.RatesScaled = MakeRadioButton(this.ScaleBox, "Rates per", 10, 42);
            this.RatesScaled.Size = new Size(80, 20);
            this.RatesPer = new System.Windows.Forms.ComboBox();
            this.RatesPer.Items.AddRange(new object[] { "100", "1000", "10000", "100000" });
            this.RatesPer.Location = new System.Drawing.Point(95, 42);
            this.RatesPer.Size = new System.Drawing.Size(90, 20);
            this.RatesPer.Parent = this.ScaleBox;
            Label decimalsLabel = new Label();
            decimalsLabel.Text = "Decimal places";
            decimalsLabel.Location = new Point(10, 70);
            decimalsLabel.Size = new Size(85, 20);
            decimalsLabel.Parent = this.ScaleBox;
            this.Decimals = new System.Windows.Forms.ComboBox();
            this.Decimals.Items.AddRange(new object[] { "0", "1", "2", "3", "4", "5", "6", "7", "8" });
            this.Decimals.Location = new System.Drawing.Point(95, 68);
            this.Decimals.Size = new System.Drawing.Size(60, 20);
            this.Decimals.Parent = this.ScaleBox;

            // layout and export
            this.LayoutBox = MakeGroupBox(this.WorkArea, "Layout and Export", 10, 230, 300, 130);
            this.IndicatorsInRows = MakeRadioButton(this.LayoutBox, "Indicators in rows", 10, 20);
            this.IndicatorsInColumns = MakeRadioButton(this.LayoutBox, "Indicators in columns", 10, 40);
            this.ExportTitle = MakeCheckBox(this.LayoutBox, "Export the report header", 10, 65);
            this.IncludeIndicatorName = MakeCheckBox(this.LayoutBox, "Include indicator names", 10, 85);

            // area geography
            this.FipsBox = MakeGroupBox(this.WorkArea, "Geography (Area reports)", 320, 270, 300, 70);
            this.ShowFIPSCode = MakeRadioButton(this.FipsBox, "Show FIPS codes", 10, 20);
            this.ShowFIPSName = MakeRadioButton(this.FipsBox, "Show geographic names", 10, 42);
            this.PopulationBox = MakeGroupBox(this.WorkArea, "Population (Area reports)", 320, 345, 300, 95);
            this.UseCountyPopOnly = MakeRadioButton(this.PopulationBox, "Counties in the data only", 10, 20);
            this.UseTotalPop = MakeRadioButton(this.PopulationBox, "Total population", 10, 42);
            this.CalcRiskAdjustPovcat = new System.Windows.Forms.CheckBox();
            this.CalcRiskAdjustPovcat.Text = "Risk adjust by poverty category";
            this.CalcRiskAdjustPovcat.Location = new System.Drawing.Point(330, 445);
            this.CalcRiskAdjustPovcat.Size = new System.Drawing.Size(280, 20);
            this.CalcRiskAdjustPovcat.Parent = this.WorkArea;

            // title
            this.ReportTitleLabel = new System.Windows.Forms.Label();
            this.ReportTitleLabel.Text = "Report title";
            this.ReportTitleLabel.Location = new System.Drawing.Point(10, 375);
            this.ReportTitleLabel.Size = new System.Drawing.Size(100, 20);
            this.ReportTitleLabel.Parent = this.WorkArea;
            this.Title = new System.Windows.Forms.TextBox();
            this.Title.Location = new System.Drawing.Point(10, 397);
            this.Title.Size = new System.Drawing.Size(300, 20);
            this.Title.Parent = this.WorkArea;

            // 
            // WorkArea
            // 
            this.WorkArea.Size = new System.Drawing.Size(630, 484);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 532);
            this.Buttons.Size = new System.Drawing.Size(774, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(774, 46);
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 484);
            // 
            // WOptions
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(774, 564);
            this.Name = "WOptions";
            this.Text = "Additional Options";
            this.WorkArea.ResumeLayout(false);
            this.WorkArea.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
