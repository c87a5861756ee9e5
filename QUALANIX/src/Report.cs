using System;
using System.Collections;

namespace QUALANIX
{
    /// <summary>
    /// One generated report, as stored in a row of report_list (GReportGenerator.GetReports). The
    /// Y/N columns are held as bools; Inds caches the report's indicators once they are read.
    /// </summary>
    public class Report
    {
        public int id;
        public string name;
        /// <summary>Area or Provider; also the suffix of the wide table report_data_[target]</summary>
        public string target;

        public int numStrats;
        /// <summary>report_list.strats, the stratifier names as one string</summary>
        public string stratString;
        /// <summary>strat_1_name ... strat_10_name; null where unused</summary>
        public string[] strats;
        public DateTime createdDate;

        public bool hasObservedRates;
        public bool hasExpectedRates;
        public bool hasRiskAdjRates;
        public bool hasSmoothedRates;
        public bool hasConfInterval;
        public bool hasCellSuppression;
        public bool hasOERatio;
        public bool hasPopRates;
        public bool indicatorsAsColumns;
        public bool showIndicatorNames;

        public int ratesPer;
        public int suppressionSize;
        /// <summary>The population year of an area report; 0 when none</summary>
        public int populationDate;

        /// <summary>The report's indicators (ArrayList of Indicator), null until read</summary>
        public ArrayList Inds;

        public Report(int id, string name, string target)
        {
            this.id = id;
            this.name = name;
            this.target = target;
        }
    }
}
