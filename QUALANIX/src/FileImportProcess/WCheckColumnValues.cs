namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Data Errors Report: the findings that the Check For Data Errors pass wrote to
    /// dataset_column_errors and dataset_column_statistics, shown after WPrepareCrosswalk.
    /// </summary>
    public class WCheckColumnValues : GDataQualityReport
    {
        /// <summary>
        /// Wizard screen: the base class writes the report on its own thread.
        /// </summary>
        public WCheckColumnValues()
        {
            SetupScreen();
        }

        /// <summary>
        /// Web use: nothing is written until callreport or an export is called.
        /// </summary>
        public WCheckColumnValues(bool isWeb) : base(true)
        {
            SetupScreen();
        }

        private void SetupScreen()
        {
            helpPage = Help.Data_Errors_Report;
            DefaultFilename = "dataerrors";
            this.Text = "Data Errors Report";
        }

        /// <summary>
        /// Summary counts, then the record and file warnings of the validation pass, then the
        /// missing values and ranges of each mapped column.
        /// </summary>
        protected override void ShowReport()
        {
            ShowPassReport("Data Errors Report", global.DataValidationPass, () =>
                PageCaption("These are the errors and warnings found while checking the input file "
                    + (global.options.SelectedInputFilename ?? "") + " against the data mapping.\n", 120));
        }

        /// <summary>
        /// Releases the form once the web interface has read the report.
        /// </summary>
        public void closeClass()
        {
            base.Dispose(true);
        }
    }
}
