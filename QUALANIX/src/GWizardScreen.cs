using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using QUALANIX.WinQI.Common;

namespace QUALANIX
{
	/// <summary>
	/// Makes a standard wizard screen.  It extends a basic
	/// screen to have a progress bar.
	/// </summary>
	public class GWizardScreen : QIScreen
   {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected GWizardProgress ProgressPanel;

	/// <summary>
	/// Creates the screen and wires up its buttons.
	/// </summary>
	public GWizardScreen()
	{
			InitializeComponent();
			Buttons.Screen = this;
			Buttons.OkBtn.Visible = false;       //set the default to hide the OK button.
			// Pressing Enter triggers Next.
			this.AcceptButton = Buttons.NextBtn;
			this.Resize += new EventHandler(GWizardScreen_Resize);
	}

		/// <summary>
		/// Makes a change to the screen on the screen's thread. A screen that reads or saves on a
		/// worker thread posts its changes there once the screen is shown; a screen that was never
		/// shown has no such thread and is changed at once.
		/// </summary>
		protected void OnScreenThread(MethodInvoker change)
		{
			if (InvokeRequired)
				BeginInvoke(change);
			else
				change();
		}

		private void GWizardScreen_Resize(object sender, EventArgs e)
		{
			try
			{
				// Minimizing this screen while it has a parent also minimizes the parent form. The
				// cast expects the parent to be a Form, and any exception is logged.
				if (this.WindowState == FormWindowState.Minimized && this.Parent != null)
				{
					Form form = (Form) this.Parent;
					form.WindowState = FormWindowState.Minimized;
				}
			}
			catch (Exception ex)
			{
				@global.Logger.ShowError(ex);
			}
		}

		//
		// Add progress panel items.
		//
		public override void ProgressAddItem(string item)
		{
	      ProgressPanel.MenuItem(item);
		}
    
	//
	// The basic class has no definitions for these two.
	// The GWiz has progress bars and they like these.
	//
	public override void ProgressAddHeading(string heading)
	{
		ProgressPanel.Heading(heading);
	}
	public override void ProgressAddHilightedItem(string item)
	{
		ProgressPanel.MenuItemHighlighted(item);
	}

		public bool CalledFromWizard = true;

		//
		// Come here when the user indicates to run.  We kick off a separate
		// thread to do the actual execution.
		//
		bool started = false;
		/// <summary>
		/// The started flag makes repeated run requests do nothing until Run returns. The work runs
		/// on a background thread, so the UI stays responsive and the thread does not keep the
		/// process alive at exit.
		/// </summary>
		public override void KickOffRunThread(object obj, System.EventArgs pa)
		{
			if (started)
				return;
			started = true;
			System.Threading.ThreadStart ts = new System.Threading.ThreadStart(this.RunAsThread);
			System.Threading.Thread t = new System.Threading.Thread(ts);
			t.IsBackground = true;
			t.Start();
		}

		private void RunAsThread()
		{
			started = true;
			Run();
			started = false;
		}

		/// <summary>
		/// Subclasses put the work to run here. It executes on the background thread, not the UI
		/// thread.
		/// </summary>
		protected virtual void Run()
		{
		
		}

		/// <summary>
		/// Subclasses release or stop what the screen is still doing here. The base class has
		/// nothing to clean up.
		/// </summary>
		public virtual void CleanupScreen()
		{
		}

	#region Dispose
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
	#endregion Dispose

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ProgressPanel = new GWizardProgress();
			this.SuspendLayout();
			// 
			// WorkArea
			// 
			this.WorkArea.DockPadding.Bottom = 32;
			this.WorkArea.DockPadding.Top = 46;
			this.WorkArea.Location = new System.Drawing.Point(144, 48);
			this.WorkArea.Name = "WorkArea";
			this.WorkArea.Size = new System.Drawing.Size(448, 376);
			// 
			// Buttons
			// 
			this.Buttons.Name = "Buttons";
			// 
			// Banner
			// 
			this.Banner.Name = "Banner";
			// 
			// ProgressPanel
			// 
			this.ProgressPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.ProgressPanel.BackColor = System.Drawing.Color.LightSteelBlue;
			this.ProgressPanel.Location = new System.Drawing.Point(0, 48);
			this.ProgressPanel.Name = "ProgressPanel";
			this.ProgressPanel.Size = new System.Drawing.Size(144, 376);
			this.ProgressPanel.TabIndex = 0;
			// 
			// GWizardScreen
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(570, 456);
			this.Controls.Add(this.ProgressPanel);
			this.Name = "GWizardScreen";
			this.Controls.SetChildIndex(this.ProgressPanel, 0);
			this.Controls.SetChildIndex(this.WorkArea, 0);
			this.Controls.SetChildIndex(this.Buttons, 0);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.ResumeLayout(false);

		}
    

		#endregion
	}
}
