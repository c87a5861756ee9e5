/*
 * Welcome page of the sampling wizard: a heading and directions in the wizard's work area, with
 * help set to the sampling wizard page and Next labelled Begin.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// First page of the sampling wizard: says what the wizard does.
    /// </summary>
    public class WSampleSplash : GWizardScreen
    {
        private Label Heading;
        private Label Directions;

        public WSampleSplash()
        {
            InitializeComponent();
            helpPage = Help.Quality_Indicators_Sampling_Wizard;
            // The welcome page is the first screen, so Back is hidden.
            Buttons.BackBtn.Visible = false;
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
            this.Heading.Text = "Quality Indicators Sampling Wizard";

            this.Directions.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.Directions.Location = new Point(24, 72);
            this.Directions.Size = new Size(400, 160);
            this.Directions.Text = "This wizard draws a sample of the discharges flagged by the indicators.\n\n" +
                "You will set the sampling parameters, run the sample, then view the sampled discharges.";

            this.WorkArea.Controls.Add(this.Heading);
            this.WorkArea.Controls.Add(this.Directions);
            this.Name = "WSampleSplash";
            this.Text = "Sampling Wizard";
            this.WorkArea.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
