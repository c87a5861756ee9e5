/*
 * View state for a paged patient-level report. PatientReportModel carries the module,
 * rows-per-page and indicator choices, each with an isSelected flag, along with filter radios and
 * a checkbox, paging totals, the table and selected strat name and value pairs. P_CurrentSetting
 * holds the current selections as plain values: module, indicator, radio choice, checkbox, rows
 * per page, search key, page and sort.
 */
using System.Collections.Generic;
using QUALANIX.Business;

namespace QUALANIX.Models
{
    public class PatientReportModel
    {
        public List<P_Module> moduleList { get; set; }
        public List<P_Perpage> rowsPerPageList { get; set; }
        public List<P_Indicator> indicatorList { set; get; }
        public P_Filter filterOpts { get; set; }
        public string SourceData { get; set; }
        public int currentPageNo { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
        /// <summary>
        /// Typed as object, so its shape depends entirely on the code that fills it.
        /// </summary>
        public object reportTable { set; get; }
        public List<SelectedStrat> selectedStratsList { get; set; }
    }

    public class P_Perpage
    {
        /// <summary>
        /// Kept as text, not as a number.
        /// </summary>
        public string rowsPerpage { get; set; }
        public bool isSelected { get; set; }
    }


    public class P_Module
    {
        public string name { get; set; }
        public bool isSelected { get; set; }
    }

    public class P_Indicator
    {
        public string module { get; set; }
        public int number { get; set; }
        public string name { get; set; }
        public string colname { get; set; }
        public bool isSelected { get; set; }
        /// <summary>
        /// Flag stored per indicator alongside isSelected.
        /// </summary>
        public bool hasDenom { get; set; }

    }

    public class P_Filter
    {
        /// <summary>
        /// Radios is a list of labelled options, but CheckBoxs is a single object holding one flag.
        /// </summary>
        public List<_Radio> Radios  { get; set; }
        public _CheckBox CheckBoxs  { get; set; }
    }
   
    public class _Radio
    {
        public string radioLabel { get; set; }
        public bool isSelect  { get; set; }
    }

   public class _CheckBox
    {
        public bool showExcusion { get; set; }
    }

   
    public class P_CurrentSetting
    {
        public List<string> current_moduleList { get; set; }
        public string current_module { get; set; }
        public string current_indicator { get; set; }
        public string current_radioselection { get; set; }
        public bool current_checkbox  { get; set; }
        public string current_rowsperpage { get; set; }
        public string current_searchkey  { get; set; }
        /// <summary>
        /// current_page and current_sortorder are ints, while the other settings are strings or a
        /// bool.
        /// </summary>
        public int current_page { get; set; }
        public string current_sortname { get; set; }
        public int current_sortorder { get; set; }

    }

    public class SelectedStrat
    {
        public string StratName { get; set; }
        public string StratValue { get; set; }
    }

}
