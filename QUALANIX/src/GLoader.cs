using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;


namespace QUALANIX {
	///<summary>
	/// This is the window the user sees while the extract program is
	/// running.
	///</summary>
	public class GLoader : System.Windows.Forms.Form {
		protected System.ComponentModel.IContainer components;
		protected System.Windows.Forms.ProgressBar Progress;
		protected System.Windows.Forms.Label Messager;
		
		private System.Windows.Forms.Button CancelBtn;

		/// <summary>
		/// Paint fires on every repaint, so this flag keeps Run to a single call.
		/// </summary>
		protected bool started = false;


		/// <summary>
		/// This is a small dialog which displayers a progress bar while the server
		/// processes the file.  The processing occurs when the window is shown.
		/// </summary>
		public GLoader() {
			InitializeComponent();
			Paint += new System.Windows.Forms.PaintEventHandler(this.painter);
		}


		/// <summary>
		/// Allows other classes to "click" this thing's Cancel button.
		/// </summary>
		protected void GoBack() {
			// A No result tells the caller the work was abandoned, the same as pressing Cancel.
			// FinishScreen returns Yes instead.
			DialogResult=DialogResult.No;
			Close();
			return;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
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
		private void InitializeComponent() {
			this.Progress = new System.Windows.Forms.ProgressBar();
			this.Messager = new System.Windows.Forms.Label();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Progress
			// 
			this.Progress.Location = new System.Drawing.Point(32, 80);
			this.Progress.Name = "Progress";
			this.Progress.Size = new System.Drawing.Size(264, 23);
			this.Progress.TabIndex = 0;
			// 
			// Messager
			// 
			this.Messager.Location = new System.Drawing.Point(8, 24);
			this.Messager.Name = "Messager";
			this.Messager.Size = new System.Drawing.Size(296, 48);
			this.Messager.TabIndex = 1;
			this.Messager.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// CancelBtn
			// 
			this.CancelBtn.Location = new System.Drawing.Point(136, 120);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.TabIndex = 2;
			this.CancelBtn.Text = "Cancel";
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// GLoader
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(328, 150);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.Messager);
			this.Controls.Add(this.Progress);
			this.Name = "GLoader";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Please Wait";
			this.Load += new System.EventHandler(this.ProgressBar_Load);
			this.ResumeLayout(false);
		}
	
		/// <summary>
		/// Run is started from the first paint so the dialog is already visible. Run executes on
		/// the UI thread inside this paint handler.
		/// </summary>
		private void painter(object obj , PaintEventArgs pa){
			if(started) return;
			started = true;
			Run();
		}
		#endregion
		/// <summary>
		/// This is called the first time the form is painted.  This causes
		/// the form to show before the long, slow steps are run.
		/// </summary>
		public virtual void Run() {

		}

		/// <summary>
		/// Sets up the progress bar so that consumers can just say
		/// myInstance.Progress.PerformStep() to get the bar to look
		/// like it's changed.
		/// </summary>
		protected void ProgressBar_Load(object sender, System.EventArgs e) {
			// Value starts at Minimum, so ten PerformStep calls move the bar from 1 to 11, which
			// is full.
			Progress.Minimum=1;
			Progress.Maximum=11;
			Progress.Step=1;
		}

		/// <summary>
		/// Closes this form with a Yes result.
		/// </summary>
		protected void FinishScreen() {
			DialogResult = DialogResult.Yes;
			Close();
			return;
		}

		/// <summary>
		/// Handler function for Cancel button.
		/// </summary>
		private void CancelBtn_Click(object sender, System.EventArgs e) {
			DialogResult = DialogResult.No;
			Close();
		}
	}
}
