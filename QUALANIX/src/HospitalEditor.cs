// QUALANIXApp.HospitalEditor.cs

using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// One row of the hospital table editor. It shows the id and discharge count as labels and lets
    /// the user edit the name and the Hospstco code, turning an edited box blue while it differs
    /// from the value it opened with.
    /// </summary>
    public class HospitalEditor : UserControl
    {
        private int originalHospstco;
        private string originalName;

        private System.ComponentModel.IContainer components = null;
        public TextBox Hospstco;
        public TextBox HospName;
        public Label CountyName;
        public Label Hospid;
        public Label NumDischarges;

        private HospitalEditor()
        {
            InitializeComponent();
        }
        public HospitalEditor(string id, string name, int numDischarges, int stco, string county)
        {
            InitializeComponent();

            Hospid.Text = id;
            HospName.Text = (name != null) ? name : "";

            Hospstco.Text = (stco > 0) ? stco.ToString() : "";
            if (stco <= 0)
            {
                CountyName.Text = "";
            }
            else
            {
                CountyName.Text = (county != null) ? county : "Unknown";
            }

            // originalHospstco must use the same encoding as HospstcoNum. A blank box gives -1, so
            // an unset value passed in as 0 or below is stored as -1.
            originalHospstco = (stco > 0) ? stco : -1;
            originalName = HospName.Text;
            NumDischarges.Text = numDischarges.ToString();

            HospName.TextChanged += new EventHandler(HospName_TextChanged);
            Hospstco.TextChanged += new EventHandler(Hospstco_TextChanged);
        }

        public bool DataValid()
        {
            // Valid means the box is blank (-1) or holds a code from 1 to 99999, while -2 marks
            // bad input. For example, "0" or "abc" give -2, so DataValid returns false.
            int s = HospstcoNum();
            return (s > 0 || s == -1);
        }

        /// <summary>
        /// Parses Hospstco.Text: -1 for null or blank, the number itself for 1 to 99999, and -2 for
        /// anything else, including text that is not a number, zero and negatives. MaxLength 5
        /// already limits input to five characters.
        /// </summary>
        public int HospstcoNum()
        {
            string s = Hospstco.Text;
            if (s == null) return -1;

            s = s.Trim();
            if (s.Length == 0) return -1;

            try
            {
                int val = int.Parse(s);
                if (val > 0 && val < 100000) return val;
                return -2;
            }
            catch
            {
                return -2;
            }
        }


        /// <summary>
        /// Returns the trimmed name, or null when the box is empty or holds only spaces.
        /// </summary>
        public string HospitalName()
        {
            if (HospName.Text == null) return null;

            string s = HospName.Text.Trim();
            if (s.Length == 0) return null;
            return s;
        }

        public bool DataChanged()
        {
            // The code is compared after parsing, so " 123 " still equals an original 123. The
            // name is compared untrimmed, so added spaces count as a change.
            return (HospstcoNum() != originalHospstco || HospName.Text != originalName);
        }

        private void Hospstco_TextChanged(object sender, System.EventArgs e)
        {
            Hospstco.ForeColor = (HospstcoNum() != originalHospstco) ? Color.Blue : Color.Black;
            // The county label takes the same color, so a code edit shows in both places.
            CountyName.ForeColor = Hospstco.ForeColor;
        }

        private void HospName_TextChanged(object sender, System.EventArgs e)
        {
            HospName.ForeColor = (HospName.Text != originalName) ? Color.Blue : Color.Black;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Hospstco = new System.Windows.Forms.TextBox();
            this.HospName = new System.Windows.Forms.TextBox();
            this.CountyName = new System.Windows.Forms.Label();
            this.Hospid = new System.Windows.Forms.Label();
            this.NumDischarges = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Hospstco
            // 
            this.Hospstco.Location = new System.Drawing.Point(453, -3);
            this.Hospstco.MaxLength = 5;
            this.Hospstco.Name = "Hospstco";
            this.Hospstco.Size = new System.Drawing.Size(116, 21);
            this.Hospstco.TabIndex = 1;
            // 
            // HospName
            // 
            this.HospName.Location = new System.Drawing.Point(70, -3);
            this.HospName.MaxLength = 50;
            this.HospName.Name = "HospName";
            this.HospName.Size = new System.Drawing.Size(249, 21);
            this.HospName.TabIndex = 2;
            // 
            // CountyName
            // 
            this.CountyName.AutoSize = true;
            this.CountyName.Location = new System.Drawing.Point(575, -1);
            this.CountyName.Name = "CountyName";
            this.CountyName.Size = new System.Drawing.Size(143, 15);
            this.CountyName.TabIndex = 3;
            this.CountyName.Text = "XX - Some County Name";
            // 
            // Hospid
            // 
            this.Hospid.AutoSize = true;
            this.Hospid.Location = new System.Drawing.Point(-3, -1);
            this.Hospid.Name = "Hospid";
            this.Hospid.Size = new System.Drawing.Size(11, 15);
            this.Hospid.TabIndex = 4;
            this.Hospid.Text = "-";
            // 
            // NumDischarges
            // 
            this.NumDischarges.AutoSize = true;
            this.NumDischarges.Location = new System.Drawing.Point(351, -1);
            this.NumDischarges.Name = "NumDischarges";
            this.NumDischarges.Size = new System.Drawing.Size(14, 15);
            this.NumDischarges.TabIndex = 5;
            this.NumDischarges.Text = "0";
            // 
            // HospitalEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.Controls.Add(this.NumDischarges);
            this.Controls.Add(this.Hospid);
            this.Controls.Add(this.CountyName);
            this.Controls.Add(this.HospName);
            this.Controls.Add(this.Hospstco);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "HospitalEditor";
            this.Size = new System.Drawing.Size(729, 18);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
