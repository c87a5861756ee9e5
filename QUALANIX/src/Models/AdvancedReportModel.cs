/*
 * Plain data shapes for an advanced mapping report. MapCheckVariable ties a QI variable to an
 * input variable and column, and AdvancedReportVariable describes one target column with its
 * affected row count and error text. Both carry ModuleImpacts, which holds one list per IQI, PQI,
 * PDI and PSI module, and Warnings, which holds three text fields.
 */
using System.Collections.Generic;
namespace QUALANIX.Models
{
    public class MapCheckVariable
    {
        public bool is_recommended {get;set;}
        public string group { get; set; }
        public List<string> modules { get; set; }
        public ModuleImpacts module_impacts{ get; set; }
        public string qi_variable {get; set; }
        public string input_variable {get; set; }
        /// <summary>
        /// Nullable, so a variable with no input column can hold null instead of a column index.
        /// </summary>
        public int? input_column {get; set; }
        public Warnings warnings{ get; set; }
    }

    public class AdvancedReportVariable
    {
        public string target_column {get; set; }
        public int affected_rows { get; set; }
        public List<string> modules { get; set; }
        public ModuleImpacts module_impacts { get; set; }
        public string error_msg {get; set; }
        public Warnings warnings { get; set; }
    }

    public class ModuleImpacts
    {
        public List<string> IQI { get; set; }
        public List<string> PQI { get; set; }
        public List<string> PDI { get; set; }
        public List<string> PSI { get; set; }
    }
    public class Warnings
    {
       
        public string indicator_logic { get; set; }

        public string risk_adjustment { get; set; }

        public string no_modules_impacted { get; set; }
    }
}
