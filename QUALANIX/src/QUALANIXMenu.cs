/*
 * Builds a vertical text menu as a column of labels grouped under headings, and acts on clicks by
 * the clicked label's text. The constructor creates the three shared handlers first, then calls
 * Heading and MenuItem in order. Both move one shared labelLoc cursor down, so the order of calls
 * sets the layout. ItemClicked matches the label text against the string constants and opens
 * wizards, dialogs or MainWindow actions, so the control must sit directly inside a MainWindow.
 * Hover highlighting draws a border and uses the items list to clear the others.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using QUALANIX.FileImportProcess;
using QUALANIX.WinQI.Common;

namespace QUALANIX
{
    /// <summary>
    /// Summary description for MainMenu.
    /// </summary>
    public class QUALANIXMenu : UserControl
    {

        /// <summary>
        /// These constants are both the label captions and the case keys in ItemClicked, so
        /// changing one renames the item and its action together. Two constants with equal text
        /// would clash as case labels and fail to compile.
        /// </summary>
        public const string ImportData = "Import Data Wizard";
        public const string ExportData = "Export Data";

        public const string OpenQIFile = "Open QI File";
        public const string SaveQIFile = "Save QI File";
        public const string DischargeLevelReporting = "Patient Level Report";

        public const string AreaReport = "Area Report Wizard";
        public const string ProviderReport = "Provider Report Wizard";
        public const string WebReport = "Web Report Wizard";
        public const string ViewReport = "View Saved Reports";
        public const string OpenSavedReport = "Open Saved Report";
        public const string ShowQuickReport = "Quick Report";

        public const string OptionsWindow = "Program Options";
        public const string DataLoadReport = "Data Load Report";
        public const string SaveSessionLog = "Save QI Session Log";

        public const string HelpUsingQI = "Using QI Application";
        public const string HelpWebsite = "QI Website";
        public const string HelpContact = "Contact QI Support";

        public const string Exit = "Exit Program";

        public const string EditHospitals = "Hospital Table"; 

        /// <summary>
        /// This debug entry is added to the menu only when debug.DebugMenuLink is set, and clicking
        /// it calls debug.ShowWindow.
        /// </summary>
        public const string JeffTemp = "Temporary For Debugging";

        #region Event Handler Definitions
        /// <summary>
        /// Created once in the constructor and shared by every item, so each label subscribes the
        /// same delegate instances.
        /// </summary>
        EventHandler click;
        EventHandler highlight;
        EventHandler unhighlight;
        #endregion

        #region Private Vars: Options (color, fonts, labels)
        /// <summary>
        /// labelLoc is the layout cursor that Heading and MenuItem move down. YSpacing is the step
        /// for each row, and SectionSpacing is the extra gap above each heading.
        /// </summary>
        private int YSpacing = 22;
        private Point labelLoc = new Point(10, 32);
        private Size labelsize = new System.Drawing.Size(160, 18);
        private int SectionSpacing = 20;
        /// <summary>
        /// Holds only the item labels, not the headings, so ClearHighlighting never touches the
        /// headings.
        /// </summary>
        private ArrayList items = new ArrayList();
        private Font HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 10.0F, System.Drawing.FontStyle.Bold);
        private Font ItemFont = new System.Drawing.Font("Microsoft Sans Serif", 10.0F, System.Drawing.FontStyle.Regular);
        private Color HeadingColor = Color.Black;
        private Color SelectedColor = Color.Red;
        private Color ItemColor = Color.Blue;
        #endregion

        private System.ComponentModel.Container components = null;

        #region Constructor Form Definition
        public QUALANIXMenu()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The handlers must exist before the MenuItem calls below subscribe them. Adding a
            // null delegate does nothing, so labels made earlier would ignore hover and click.
            click = new EventHandler(ItemClicked);
            highlight = new EventHandler(HighlightLabel);
            unhighlight = new EventHandler(UnHighlightLabel);

            #region Menu Design
            // A worked layout: labelLoc starts at Y 32. Heading("Data") adds 20, places its label
            // at 52, then moves to 74. ImportData sits at 74 and ExportData at 96. The cursor is
            // then at 118, so the "Reports" heading adds 20 and lands at 138.
            Heading("Data");
            MenuItem(ImportData);
            MenuItem(ExportData);
            Heading("Reports");
            MenuItem(AreaReport);
            MenuItem(ProviderReport);
            MenuItem(ViewReport);
            MenuItem(DischargeLevelReporting);
            MenuItem(ShowQuickReport);
            Heading("Tools");
            MenuItem(OptionsWindow);
            MenuItem(DataLoadReport);
            MenuItem(SaveSessionLog);
            MenuItem(EditHospitals);
            Heading("Help");
            MenuItem(HelpUsingQI);
            MenuItem(HelpWebsite);
            MenuItem(HelpContact);
            Heading("Exit");
            // When enabled, the debug item goes under the Exit heading just above Exit, which
            // moves Exit down one row.
            if (debug.DebugMenuLink)
                MenuItem(JeffTemp);
            MenuItem(Exit);
            // The empty trailing heading leaves a gap and a blank label after the last item.
            Heading("");
            #endregion
        }
        #endregion
        private void Heading(string text)
        {

            // The gap is added before the heading is placed, so every heading, including the
            // first, sits SectionSpacing below the cursor.
            labelLoc.Y += SectionSpacing;

            Label heading = new Label();
            heading.Size = labelsize;
            heading.ForeColor = HeadingColor;
            heading.Font = HeadingFont;
            heading.Text = text;
            heading.Parent = this;
            heading.Show();
            heading.Location = labelLoc;
            labelLoc.Y += YSpacing;
        }

        private void MenuItem(string text)
        {
            Label item = new Label();
            item.Size = labelsize;
            item.Text = text;
            item.Parent = this;
            item.Show();
            // Items use the cursor as it stands, with no extra gap. Point is a struct, so Location
            // gets a copy, and later cursor moves do not shift labels already placed.
            item.Location = labelLoc;
            labelLoc.Y += YSpacing;

            // Events and handlers
            item.ForeColor = ItemColor;
            item.Font = ItemFont;
            item.MouseEnter += highlight;
            item.MouseLeave += unhighlight;
            item.Click += click;
            items.Add(item);
        }

        /// <summary>
        /// Removes the border from every item label, so after HighlightLabel runs, only one item at
        /// most still shows the hover border.
        /// </summary>
        private void ClearHighlighting()
        {
            foreach (Label label in items)
            {
                label.BorderStyle = System.Windows.Forms.BorderStyle.None;
            }
        }
        #region Handlers
        private void ItemClicked(Object sender, EventArgs e)
        {
            // The label text picks the action, so each case must match the constant that was used
            // to build the item.
            string text = ((Label)sender).Text;
            // This cast runs before the switch on every click, and it requires this control's
            // Parent to be a MainWindow.
            MainWindow mainWindow = (MainWindow)this.Parent;
            switch (text)
            {
                case ImportData:
                    new Wizard(mainWindow, Wizard.DataLoad);
                    break;

                case ExportData:
                    mainWindow.ExportData();
                    break;

                case AreaReport:
                    // This displays the area report wizard form.
                    new Wizard(mainWindow, Wizard.AreaReport);
                    break;

                case ProviderReport:
                    new Wizard(mainWindow, Wizard.ProviderReport);
                    break;

                case WebReport:
                    new Wizard(mainWindow, Wizard.WebReport);
                    break;

                case ViewReport:
                    mainWindow.ShowReports();
                    break;

                case SaveSessionLog:
                    mainWindow.SaveSessionLog();
                    break;


                // Dialogs are shown modally with mainWindow as owner, so this handler waits until
                // they close.
                case ShowQuickReport:
                    QuickReport quickReport = new QuickReport();
                    quickReport.ShowDialog(mainWindow);
                    break;

                case EditHospitals:
                    WEditHospitalTable editHospitals = new WEditHospitalTable();
                    editHospitals.ShowDialog(mainWindow);
                    break;

                case OptionsWindow:
                    WProgramOptions options = new WProgramOptions();
                    options.ShowDialog(mainWindow);
                    break;

                case DataLoadReport:
                    WDataLoadReport report = new WDataLoadReport();
                    // We want the Data Load Report called from the menu to have the next and back buttons disabled
                    report.CalledFromWizard = false;
                    report.Buttons.NextBtn.Visible = false;
                    report.Buttons.BackBtn.Visible = false;
                    report.Buttons.CancelBtn.Text = "Close";
                    report.ShowDialog(mainWindow);
                    break;

                case JeffTemp:
                    debug.ShowWindow();
                    break;

                case DischargeLevelReporting:
                    PatientReporting patientReporting = new PatientReporting();
                    patientReporting.ShowDialog(mainWindow);
                    break;

                case Exit:
                    mainWindow.ExitProgram();
                    break;

                case HelpUsingQI:
                    // Opens Help at the default context, casting the window handle to int to match
                    // Help.Show.
                    Help.Show(Help.UseForDefault, (int)mainWindow.Handle);
                    break;

                case HelpWebsite:
                    // The program path is stored encrypted in the IEXP app setting and decrypted
                    // here, and the site address comes from QI_URL. Process.Start runs that
                    // program with the URL as its argument.
                    string defPath = SymmetricEncryptionHelper.DecryptASCIIString(ConfigurationManager.AppSettings["IEXP"]);
                    string url = ConfigurationManager.AppSettings["QI_URL"];
                    System.Diagnostics.Process.Start(defPath, url);
                    break;

                case HelpContact:
                    HelpContactInfo();
                    break;
            }

            // Runs after every click, whichever case matched. An IntPtr.Size of 4 means a 32-bit
            // process and 8 means 64-bit, and the result is logged each time.
            if (IntPtr.Size == 4)
            {
                global.Logger.Log("WinQI is running in a 32-bit process");
            }
            else if (IntPtr.Size == 8)
            {
                global.Logger.Log("WinQI is running in a 64-bit process");
            }
        }
        #endregion

        #region Help Contact Info Method


        /// <summary>
        /// Helps the Contact Information
        /// </summary>
        /// <example>
        /// <code>
        /// HelpContactInfo();
        /// </code>
        /// </example>
        private void HelpContactInfo()
        {
            // Passing the parent as owner keeps the message box tied to that window.
            MessageBox.Show(this.Parent,
                            "You can contact the Quality Indicators Support team for " +
                            "questions about this application or for further details about any of the quality indicators by " +
                            "emailing support@helpdesk.example" +
                            "\n\n" +
                            "For questions about error messages, please include the following information:\n" +
                            " - QI Session Log\n" +
                            " - Mapping File (if any) or a copy of the Summary of Variables report\n" +
                            " - Data Load Report (if any)\n",
                            HelpContact);
        }
        #endregion

        #region Highlighting Methods


        /// <summary>
        /// Highlights the label.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <example>
        /// <code>
        /// void HighlightLabel(object sender, System.EventArgs e)
        /// </code>
        /// </example>
        void HighlightLabel(object sender, System.EventArgs e)
        {
            // Clearing all borders first means only the hovered label ends up with a border, even
            // if another item still had one.
            ClearHighlighting();
            (sender as Label).BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }


        /// <summary>
        /// Unhighlights the label.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <example>
        /// <code>
        /// void UnHighlightLabel(object sender, System.EventArgs e)
        /// </code>
        /// </example>
        void UnHighlightLabel(object sender, System.EventArgs e)
        {
            (sender as Label).BorderStyle = System.Windows.Forms.BorderStyle.None;
        }
        #endregion

        #region misc stat3

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer code adds no components, so components stays null and only the base
            // disposal does work.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // MainMenu
            // 
            this.BackColor = Color.AliceBlue;
            this.Name = "MainMenu";
            this.Size = new System.Drawing.Size(160, 624);

        }
        #endregion
        #endregion
    }

}
