/*
 * Supplies the wizard's bottom button strip and turns each click into a call on the QIScreen held
 * in Screen. Back, Cancel, Next and Ok each set the screen's DialogResult, run CancelScreen or
 * CompleteScreen, and then close the screen. Next and Ok first require ValidateUserInput to return
 * true, and DisableNext can block Next altogether.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace QUALANIX
{
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public class GBackNextCancelHelp : System.Windows.Forms.UserControl
	{
		public Button HelpBtn;
		public Button CancelBtn;
		public Button NextBtn;
		public Button BackBtn;
		public Button OkBtn;
        public Button SaveBtn;
		/// <summary>
		/// When this is non-null, Next shows this text and disables itself instead of advancing; it
		/// is set through DisableNext.
		/// </summary>
		private string NextBlockedMessage;
		//Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The host must set this before any button is clicked, because every click handler calls
		/// into it.
		/// </summary>
		public QIScreen Screen;

		public GBackNextCancelHelp()
		{
			InitializeComponent();
            // Save Report stays hidden unless a screen turns it on, as GDataQualityReport does.
            SaveBtn.Visible = false;
		}

		private void BackBtn_Click(object sender, System.EventArgs e)
		{
			Screen.DialogResult = Wizard.BackResult;
			Screen.CancelScreen();
			Screen.Close();
		}

		private void CancelBtn_Click(object sender, System.EventArgs e)
		{
			Screen.DialogResult = DialogResult.Cancel;
            Screen.CancelPressed = true;
			Screen.CancelScreen();
			Screen.Close();
        }

		private void NextBtn_Click(object sender, System.EventArgs e)
		{
			if (NextBlockedMessage != null)
			{
				MessageBox.Show(NextBlockedMessage);
				NextBtn.Enabled = false;
				return;
			}

			if (!Screen.ValidateUserInput()) return;

			Screen.DialogResult = Wizard.NextResult;
			Screen.CompleteScreen();
			Screen.Close();
		}

		public void DisableNext(string message)
		{
			NextBlockedMessage = message;
		}

		private void OkBtn_Click(object sender, System.EventArgs e)
		{
			if (!Screen.ValidateUserInput()) return;

			Screen.DialogResult = DialogResult.Yes;
			Screen.CompleteScreen();
			Screen.Close();
		}

        private void SaveBtn_Click(object sender, EventArgs e)
        {
            Screen.SaveReport();
        }


        private void HelpBtn_Click(object sender, EventArgs e)
		{
			Screen.ShowHelpFromHlpFile();
		}

        #region Component Designer

        protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) 
			{
				components.Dispose();	
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.HelpBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.NextBtn = new System.Windows.Forms.Button();
			this.BackBtn = new System.Windows.Forms.Button();
			this.OkBtn = new System.Windows.Forms.Button();
			this.SaveBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// HelpBtn
			// 
			this.HelpBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.HelpBtn.Location = new System.Drawing.Point(428, 4);
			this.HelpBtn.Name = "HelpBtn";
			this.HelpBtn.Size = new System.Drawing.Size(77, 23);
			this.HelpBtn.TabIndex = 0;
			this.HelpBtn.Text = "Help";
			this.HelpBtn.Click += new System.EventHandler(this.HelpBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(352, 4);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(77, 23);
			this.CancelBtn.TabIndex = 0;
			this.CancelBtn.Text = "Cancel";
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// NextBtn
			// 
			this.NextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.NextBtn.Location = new System.Drawing.Point(272, 4);
			this.NextBtn.Name = "NextBtn";
			this.NextBtn.Size = new System.Drawing.Size(77, 23);
			this.NextBtn.TabIndex = 0;
			this.NextBtn.Text = "Next >";
			this.NextBtn.Click += new System.EventHandler(this.NextBtn_Click);
			// 
			// BackBtn
			// 
			this.BackBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.BackBtn.Location = new System.Drawing.Point(192, 4);
			this.BackBtn.Name = "BackBtn";
			this.BackBtn.Size = new System.Drawing.Size(77, 23);
			this.BackBtn.TabIndex = 0;
			this.BackBtn.Text = "< Back ";
			this.BackBtn.Click += new System.EventHandler(this.BackBtn_Click);
			// 
			// OkBtn
			// 
			this.OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OkBtn.Location = new System.Drawing.Point(272, 4);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(77, 23);
			this.OkBtn.TabIndex = 1;
			this.OkBtn.Text = "Ok";
			this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
			// 
			// SaveBtn
			// 
			this.SaveBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.SaveBtn.Location = new System.Drawing.Point(8, 4);
			this.SaveBtn.Name = "SaveBtn";
			this.SaveBtn.Size = new System.Drawing.Size(77, 23);
			this.SaveBtn.TabIndex = 2;
			this.SaveBtn.Text = "Save Report";
			this.SaveBtn.Click += new System.EventHandler(this.SaveBtn_Click);
			// 
			// GBackNextCancelHelp
			// 
			this.BackColor = System.Drawing.Color.LightSteelBlue;
			this.Controls.Add(this.SaveBtn);
			this.Controls.Add(this.OkBtn);
			this.Controls.Add(this.BackBtn);
			this.Controls.Add(this.NextBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.HelpBtn);
			this.Name = "GBackNextCancelHelp";
			this.Size = new System.Drawing.Size(512, 30);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
