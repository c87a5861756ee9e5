/*
 * Writes the Mapping Quick Check into the report box of GDataQualityReport, one line per QI
 * variable returned by MappingCheck. The base class calls ShowReport. Each line gives the
 * variable, the number of the mapped input column and the input name, and it goes through Err
 * instead of Data when the variable is recommended but has no input column.
 */
using QUALANIX.Business;
using QUALANIX.Models;

namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Mapping Quick Check: lists the QI variables with the input column mapped to each, and
    /// marks recommended variables that have none (from Business.MappingCheck).
    /// </summary>
    public class WCheckColumnsReport : GDataQualityReport
    {
        public WCheckColumnsReport()
        {
            helpPage = Help.Data_Mapping_Quick_Check;
            DefaultFilename = "mappingcheck";
            this.Text = "Mapping Quick Check";
        }

        protected override void ShowReport()
        {
            Section("Mapping Quick Check");
            PageCaption("The QI variables and the input columns mapped to them. Recommended variables " +
                "without an input column are shown in red.\n", 120);
            // Stops at 250 and 330 pixels line up the column number and the input name under their
            // headings.
            ReportBox.SelectionTabs = new int[] { 250, 330 };
            Bold("QI Variable\tColumn\tInput Column\n");
            foreach (MapCheckVariable v in (System.Collections.Generic.List<MapCheckVariable>)MappingCheck.GetInstance().GetMappingCheckVariables())
            {
                // A missing column number shows as "-" and a missing input name as "Not mapped".
                string line = v.qi_variable + "\t" + (v.input_column.HasValue ? v.input_column.Value.ToString() : "-")
                    + "\t" + (v.input_variable ?? "Not mapped") + "\n";
                if (v.is_recommended && !v.input_column.HasValue)
                    Err(line);
                else
                    Data(line);
            }
        }
    }
}
