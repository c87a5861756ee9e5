/*
 * Builds the last wizard screen after a data load: four labels in the work area, one of them
 * underlined and clickable like a link. The constructor hides the inherited Back, Next and Help
 * buttons and relabels Cancel, so the screen is left through Cancel or the link. The link closes
 * with the wizard's OK result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using QUALANIX;
using CDP = QUALANIX.CMDataProcess;
using XML = QUALANIX.MonXMLFunc;
using OleDB = System.Data.OleDb;
using Microsoft.Win32;
using System.Text;
using System.Data;
using QUALANIX.WebInterface.Gui;
using QUALANIX.WebInterface.PqiLogger;

namespace QUALANIX
{
	/// <summary>
	///  Final screen of the Load Data Wizard, shown when the data load has completed.
	/// </summary>
	public class FinishDataLoadWizard : GWizardScreen
	{
        public static string ClassName = "FinishDataLoadWizard";
        public static string ProgressDesc = "";

		//	controls buttons and fields
		private System.Windows.Forms.Label Instructions;

		private System.Windows.Forms.Label TitleLabel;
		private System.Windows.Forms.Label RunReportInstructions;
		private System.Windows.Forms.Label CloseWindowLink;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        public FinishDataLoadWizard()
		{

            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Buttons.BackBtn.Visible			= false;
			Buttons.NextBtn.Visible			= false;
			Buttons.HelpBtn.Visible			= false;     
            Buttons.CancelBtn.Text			= "Close Window";
            // Widens Cancel by 30 pixels, keeping its height, after its caption becomes the longer
            // "Close Window".
            Buttons.CancelBtn.Size = new Size(Buttons.CancelBtn.Size.Width + 30, Buttons.CancelBtn.Size.Height);
			
			MinimizeBox = false;

		}

		private void CloseWindowLink_Click_1(object sender, System.EventArgs e)
		{
			// DialogResult is set before Close so the code that showed this screen reads the
			// wizard's OK result as its outcome.
			DialogResult = Wizard.OkResult;
			Close();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on an explicit Dispose, not from the
			// finalizer; the base class is disposed on both paths.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinishDataLoadWizard));
            this.Instructions = new System.Windows.Forms.Label();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.RunReportInstructions = new System.Windows.Forms.Label();
            this.CloseWindowLink = new System.Windows.Forms.Label();
            this.WorkArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Size = new System.Drawing.Size(144, 888);
            // 
            // WorkArea
            // 
            this.WorkArea.Controls.Add(this.CloseWindowLink);
            this.WorkArea.Controls.Add(this.RunReportInstructions);
            this.WorkArea.Controls.Add(this.TitleLabel);
            this.WorkArea.Controls.Add(this.Instructions);
            this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WorkArea.Padding = new System.Windows.Forms.Padding(46);
            this.WorkArea.Size = new System.Drawing.Size(480, 408);
            // 
            // Buttons
            // 
            this.Buttons.Location = new System.Drawing.Point(0, 456);
            this.Buttons.Size = new System.Drawing.Size(618, 32);
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(1280, 46);
            // 
            // Instructions
            // 
            this.Instructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Instructions.Location = new System.Drawing.Point(64, 88);
            this.Instructions.Name = "Instructions";
            this.Instructions.Size = new System.Drawing.Size(344, 88);
            this.Instructions.TabIndex = 11;
            this.Instructions.Text = resources.GetString("Instructions.Text");
            // 
            // TitleLabel
            // 
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.Location = new System.Drawing.Point(64, 32);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(304, 40);
            this.TitleLabel.TabIndex = 23;
            this.TitleLabel.Text = "Data Load Completed";
            // 
            // RunReportInstructions
            // 
            this.RunReportInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RunReportInstructions.Location = new System.Drawing.Point(64, 248);
            this.RunReportInstructions.Name = "RunReportInstructions";
            this.RunReportInstructions.Size = new System.Drawing.Size(344, 80);
            this.RunReportInstructions.TabIndex = 24;
            this.RunReportInstructions.Text = "You may now run the Provider and Area Report Wizards to generate rate reports for" +
                " selected indicators and stratifiers.  You will need to run the Report Wizard mu" +
                "tiple times to get different reports. ";
            // 
            // CloseWindowLink
            // 
            this.CloseWindowLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CloseWindowLink.ForeColor = System.Drawing.Color.DarkBlue;
            this.CloseWindowLink.Location = new System.Drawing.Point(56, 192);
            this.CloseWindowLink.Name = "CloseWindowLink";
            this.CloseWindowLink.Size = new System.Drawing.Size(328, 23);
            this.CloseWindowLink.TabIndex = 0;
            this.CloseWindowLink.Text = "Close Wizard Window";
            this.CloseWindowLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.CloseWindowLink.Click += new System.EventHandler(this.CloseWindowLink_Click_1);
            // 
            // FinishDataLoadWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(618, 488);
            this.Name = "FinishDataLoadWizard";
            this.Text = "Data Load Completed";
            this.WorkArea.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
