using System;

namespace QUALANIX
{
    /// <summary>
    /// One row of the indicators table, as the report generators, the report wizard screens, the
    /// web site builder and the sample tool use it. Each caller reads a different set of columns,
    /// so each has its own constructor; fields a constructor is not given keep their defaults.
    /// The Y/N columns of the table are held as bools.
    /// </summary>
    public class Indicator
    {
        /// <summary>The module this indicator lives in {IQI, PSI, PDI, PQI, ...}</summary>
        public string module;
        /// <summary>The module-specific number of this indicator</summary>
        public int indicatorNumber;
        /// <summary>indicators.id, the key used in the summary tables (indicator_id)</summary>
        public int id;
        /// <summary>Which tables the indicator is reported from {Area, Provider}</summary>
        public string target;
        /// <summary>The discharge_main flag column and the prefix of the wide report columns</summary>
        public string colname;
        public string name;
        public string description;
        /// <summary>The table the indicator's numerators and denominators are summarized into</summary>
        public string summaryTable;
        /// <summary>The module as a quoted SQL literal, e.g. 'IQI'</summary>
        public string quotedModule;

        public bool hasRates;
        public bool summarizeDenominator;
        public bool riskAdjustDischarge;
        public bool riskAdjustPop;
        public bool isComposite;
        public bool isSelected;
        /// <summary>True when the indicator is reported at provider (area) level</summary>
        public bool provider;
        public bool area;

        /// <summary>Web site builder: rates are reported per this many discharges</summary>
        public double scale;
        public string indType;
        public string desire;
        public double webBenchmark;
        public int webVolumeMin;
        public int webVolumeMax;

        /// <summary>Sample tool: the sample type ("Flagged Cases" ...) drawn for this indicator</summary>
        public string sampleType;

        /// <summary>
        /// Indicators of a generated report (GReportGenerator.GetIndicatorsForReport).
        /// </summary>
        public Indicator(string module, int indicatorNumber, string target, string colname,
            string hasRates, string riskAdjustDischarge, string riskAdjustPop)
        {
            SetKey(module, indicatorNumber, target);
            this.colname = colname;
            this.hasRates = IsYes(hasRates);
            this.riskAdjustDischarge = IsYes(riskAdjustDischarge);
            this.riskAdjustPop = IsYes(riskAdjustPop);
        }

        /// <summary>
        /// Selected indicators to generate a report for (ReportGenerator.GetIndicators).
        /// </summary>
        public Indicator(string module, int indicatorNumber, int id, string target, string colname,
            string summaryTable, string summarizeNumerator, string summarizeDenominator,
            string riskAdjustDischarge, string riskAdjustPop)
        {
            SetKey(module, indicatorNumber, target);
            this.id = id;
            this.colname = colname;
            this.summaryTable = summaryTable;
            this.summarizeDenominator = IsYes(summarizeDenominator);
            this.riskAdjustDischarge = IsYes(riskAdjustDischarge);
            this.riskAdjustPop = IsYes(riskAdjustPop);
        }

        /// <summary>
        /// Selected indicators to generate a report for, with the composite and selection flags
        /// (GReportGenerator.GetIndicators).
        /// </summary>
        public Indicator(string module, int indicatorNumber, int id, string target, string colname,
            string summaryTable, string summarizeNumerator, string summarizeDenominator,
            string riskAdjustDischarge, string riskAdjustPop, string isComposite, string isSelected)
            : this(module, indicatorNumber, id, target, colname, summaryTable, summarizeNumerator,
                  summarizeDenominator, riskAdjustDischarge, riskAdjustPop)
        {
            this.isComposite = IsYes(isComposite);
            this.isSelected = IsYes(isSelected);
        }

        /// <summary>
        /// Indicator definitions for the web site (BuildWebsite), taken as read from the data
        /// reader; NULL numbers become 0 and NULL texts empty strings.
        /// </summary>
        public Indicator(object module, object indicatorNumber, object name, object description,
            object scale, object desire, object indType, object webBenchmark,
            object webVolumeMin, object webVolumeMax)
        {
            SetKey(Text(module), (int)Number(indicatorNumber), null);
            this.name = Text(name);
            this.description = Text(description);
            this.scale = Number(scale);
            this.desire = Text(desire);
            this.indType = Text(indType);
            this.webBenchmark = Number(webBenchmark);
            this.webVolumeMin = (int)Number(webVolumeMin);
            this.webVolumeMax = (int)Number(webVolumeMax);
        }

        /// <summary>
        /// One row of the sample tool (WSampleRun). The probability and the available count are
        /// shown in the screen's own text boxes, so only the key is kept here.
        /// </summary>
        public Indicator(int indicatorNumber, string module, float probability, string sampleType, int available)
        {
            SetKey(module, indicatorNumber, null);
            this.sampleType = sampleType;
        }

        private void SetKey(string module, int indicatorNumber, string target)
        {
            this.module = module;
            this.indicatorNumber = indicatorNumber;
            this.target = target;
            quotedModule = "'" + module + "'";
            // "All" counts for both levels, as in RAStratifierGroup.
            provider = target != null && (target.Equals("Provider") || target.Equals("All"));
            area = target != null && (target.Equals("Area") || target.Equals("All"));
        }

        private static bool IsYes(string flag)
        {
            return "Y".Equals(flag);
        }

        private static string Text(object value)
        {
            return (value == null || value == DBNull.Value) ? "" : value.ToString();
        }

        private static double Number(object value)
        {
            return (value == null || value == DBNull.Value) ? 0 : Convert.ToDouble(value);
        }

        /// <summary>
        /// Shown in the indicator check lists: IQI, 3, "Mortality" gives "IQI3: Mortality".
        /// </summary>
        public override string ToString()
        {
            return module + indicatorNumber + ": " + name;
        }
    }
}
