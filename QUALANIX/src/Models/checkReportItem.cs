namespace QUALANIX.Models
{
    /// <summary>
    /// One finding from the data check. severityOrder sets the order in which findings are shown.
    /// </summary>
    public class checkReportItem
    {
        //2 cases for column names: only one column involved e.g. age, multiple columns involved e.g. age, agedays. In back-end use comma to concatenate multiple columns. 
        public string column_name { get; set; }
        /// <summary>
        /// Nullable, so a finding can omit a row count.
        /// </summary>
        public int? records_affected { get; set; }
        public int severityOrder { get; set; }
        public string message { get; set; }
        public string system_actions { get; set; }
    }
}
