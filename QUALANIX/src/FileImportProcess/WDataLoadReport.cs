namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Data Load Report: the rows loaded and excluded, the warnings and the column statistics
    /// that WDataLoad wrote for the load pass.
    /// </summary>
    public class WDataLoadReport : GDataQualityReport
    {
        /// <summary>
        /// Wizard and menu screen: the base class writes the report on its own thread.
        /// </summary>
        public WDataLoadReport()
        {
            SetupScreen();
        }

        /// <summary>
        /// Web use: nothing is written until callreport or an export is called.
        /// </summary>
        public WDataLoadReport(bool isWeb) : base(true)
        {
            SetupScreen();
        }

        /// <summary>
        /// Batch use (-DATALOADREPORT): the report is written and saved to filename at once, and
        /// the screen then shows it.
        /// </summary>
        public WDataLoadReport(string filename) : base(true)
        {
            SetupScreen();
            ExportReport(filename);
            global.Logger.Log("Saved data load report " + filename);
        }

        private void SetupScreen()
        {
            helpPage = Help.Data_Load_Report;
            DefaultFilename = "dataload";
            this.Text = "Data Load Report";
        }

        /// <summary>
        /// The file and time of the load, then the report of the load pass.
        /// </summary>
        protected override void ShowReport()
        {
            ShowPassReport("Data Load Report", global.DataLoadPass, () =>
            {
                PageCaption("This is a summary of the data loaded into the database.\n", 120);

                Bold("Filename: ");
                Data("\t" + (global.options.LoadedInputFilename ?? "") + "\n");
                Bold("Loaded: ");
                Data("\t" + (global.options.LastUploadDateTime ?? "") + "\n");
                CR();
            });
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
