/*
 * Final wizard screen shown once the web files are generated. It offers two link-styled labels:
 * one opens the output folder in Explorer and one closes the window. Both links set
 * Wizard.CancelResult and close the form.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

namespace QUALANIX
{

	public class FinishWebsite : GWizardScreen 
	{
		public static string ClassName = "FinishWebreport";
		public static string ProgressDesc = "";

		#region Windows Form Designer generated code
        private System.Windows.Forms.Label Instructions;
        private System.Windows.Forms.Label OpenFolder;
        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.Label RunReportInstructions;
        private System.Windows.Forms.Label CloseWindowLink;
        private System.ComponentModel.IContainer components;

		#endregion

		public FinishWebsite()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Only the cancel button stays visible. It is widened by 30 pixels so that the longer
			// "Close Window" caption fits.
			Buttons.BackBtn.Visible = false;
			Buttons.NextBtn.Visible = false;
			Buttons.HelpBtn.Visible = false;
			Buttons.CancelBtn.Text = "Close Window";
			Buttons.CancelBtn.Size = new Size( Buttons.CancelBtn.Size.Width+30, Buttons.CancelBtn.Size.Height );
            this.MinimizeBox = false;

		}

		 private void OpenFolder_Click(object sender, System.EventArgs e)
		{
			try 
			{
                @global.Logger.Log("Opening folder " + @global.options.WebSaveAsDir);
                // Passing a directory path to explorer.exe opens a window on that folder.
                Process.Start("explorer.exe",@global.options.WebSaveAsDir);
				
			}
			catch (Exception ex) 
			{
				// A failure to launch Explorer is reported, but the form still closes below with
				// the same result as the close link.
				@global.Logger.ShowError( ex );
			}

			DialogResult = Wizard.CancelResult;
			Close();

		}

		private void CloseWindowLink_Click_1(object sender, System.EventArgs e)
		{
			DialogResult = Wizard.CancelResult;
			Close();

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.Instructions = new System.Windows.Forms.Label();
			this.OpenFolder = new System.Windows.Forms.Label();
			this.TitleLabel = new System.Windows.Forms.Label();
			this.RunReportInstructions = new System.Windows.Forms.Label();
			this.CloseWindowLink = new System.Windows.Forms.Label();
			WorkArea.SuspendLayout();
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
			this.WorkArea.Controls.Add(this.OpenFolder);
			this.WorkArea.Controls.Add(this.Instructions);
			this.WorkArea.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.WorkArea.Padding = new System.Windows.Forms.Padding(46, 46, 46, 46);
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
			this.Instructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
			this.Instructions.Location = new System.Drawing.Point(64, 88);
			this.Instructions.Name = "Instructions";
			this.Instructions.Size = new System.Drawing.Size(344, 88);
			this.Instructions.TabIndex = 11;
			this.Instructions.Text = "You have completed the automated generation of the public QI reporting template.  You may now install those files that you wish to publish to your web server.  ";
			// 
			// OpenFolder
			// 
			this.OpenFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.OpenFolder.ForeColor = System.Drawing.Color.DarkBlue;
			this.OpenFolder.Location = new System.Drawing.Point(56, 336);
			this.OpenFolder.Name = "OpenFolder";
			this.OpenFolder.Size = new System.Drawing.Size(328, 23);
			this.OpenFolder.TabIndex = 14;
			this.OpenFolder.Text = "Open Root Folder";
			this.OpenFolder.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.OpenFolder.Click += new System.EventHandler(this.OpenFolder_Click);
			// 
			// TitleLabel
			// 
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TitleLabel.Location = new System.Drawing.Point(64, 32);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new System.Drawing.Size(304, 40);
			this.TitleLabel.TabIndex = 23;
			this.TitleLabel.Text = "Web Files Created";
			// 
			// RunReportInstructions
			// 
			this.RunReportInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
			this.RunReportInstructions.Location = new System.Drawing.Point(64, 248);
			this.RunReportInstructions.Name = "RunReportInstructions";
			this.RunReportInstructions.Size = new System.Drawing.Size(344, 80);
			this.RunReportInstructions.TabIndex = 24;
			this.RunReportInstructions.Text = "The files that have been created can be edited for ";
			// 
			// CloseWindowLink
			// 
			this.CloseWindowLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CloseWindowLink.ForeColor = System.Drawing.Color.DarkBlue;
			this.CloseWindowLink.Location = new System.Drawing.Point(56, 192);
			this.CloseWindowLink.Name = "CloseWindowLink";
			this.CloseWindowLink.Size = new System.Drawing.Size(328, 23);
			this.CloseWindowLink.TabIndex = 0;
			this.CloseWindowLink.Text = "Close Wizard Window";
			this.CloseWindowLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.CloseWindowLink.Click += new System.EventHandler(this.CloseWindowLink_Click_1);
			// 
			// FinishWebsite
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(618, 488);
			this.Name = "FinishWebsite";
			this.Text = " Web Report Wizard Completed";
			WorkArea.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
			this.ResumeLayout(false);

		}
	}




}
