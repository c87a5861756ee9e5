/*
 * Shows the opening page of the Area or Provider report wizard, with its help page, heading and
 * text chosen from global.Target, in two labels laid out inside the inherited WorkArea.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// First page of the Area and Provider report wizards: says what the wizard does.
    /// </summary>
    public class ReportSplash : GWizardScreen
    {
        private Label Heading;
        private Label Directions;

        public ReportSplash()
        {
            InitializeComponent();
            bool area = global.Target == Target.Area;
            // Any target other than Area gets the provider help page and heading.
            helpPage = area ? Help.Welcome_Area_Report_Wizard : Help.Welcome_Provider_Report_Wizard;
            Heading.Text = area ? "Area Report Wizard" : "Provider Report Wizard";
            Directions.Text = "This wizard creates a report of the quality indicators for the loaded data.\n\n" +
                "You will select the indicators, the report period and the stratifiers, choose the rates " +
                "to show, then generate and view the report.";
            // The welcome page is the first screen, so Back is hidden.
            Buttons.BackBtn.Visible = false;
            // Next is relabelled so the user starts the wizard from this page.
            Buttons.NextBtn.Text = "Begin >";
        }

        private void InitializeComponent()
        {
            this.Heading = new Label();
            this.Directions = new Label();
            this.WorkArea.SuspendLayout();
            this.SuspendLayout();

            this.Heading.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.Heading.Location = new Point(24, 32);
            this.Heading.Size = new Size(400, 24);

            this.Directions.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.Directions.Location = new Point(24, 72);
            this.Directions.Size = new Size(400, 160);

            this.WorkArea.Controls.Add(this.Heading);
            this.WorkArea.Controls.Add(this.Directions);
            this.Name = "ReportSplash";
            this.Text = "Report Wizard";
            this.WorkArea.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
