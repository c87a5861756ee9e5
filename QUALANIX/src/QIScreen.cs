using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// This is the base form for the wizard screens. Derived screens put their content in WorkArea
    /// and get the shared banner and the navigation buttons.
    /// </summary>
    public class QIScreen : System.Windows.Forms.Form
    {
		protected System.Windows.Forms.Panel WorkArea;
		
        public GBackNextCancelHelp Buttons;

        protected System.Windows.Forms.PictureBox Banner;
        
        public bool CancelPressed;
        public bool WindowClosed;

        protected int helpPage = Help.UseForDefault;

        private System.ComponentModel.Container components = null;

        public QIScreen()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // The button bar gets a reference to this screen so its Back, Next, Cancel and Help
            // clicks can call the virtual hooks below.
            Buttons.Screen = this;

            Buttons.OkBtn.Visible = false;

            // Enter triggers Next.
            this.AcceptButton = Buttons.NextBtn;

            this.Closing += new System.ComponentModel.CancelEventHandler(this.QIScreen_Closing);
        }

        //  Returns TRUE when user input is of such a nature that the screen should move to the NEXT screen, 
        //          dialogBack must hold the user's response
        //          ie. Choice that user made when answering a radio question (ie. 0-5 yrs, 5+ yrs)
        // Returns FALSE when normal operation is desired
        public virtual bool DoScreenAutoNextResponse() { return false ;  }
        
        //  This function is called when transitioning between screens while moving towards FINISH (PrintReport)
        //      ie. each question screen has its data column applied to the data rows 
        public virtual void CompleteScreen() {}

        // This function is used to prohibit users from moving forward (Next) until correct user inputs are in place
        // Returns TRUE : when it is ok to move forward.  FALSE when it is not ok to move forward
        public virtual bool ValidateUserInput() { return true; }

        /// <summary>
        /// This is a hook for when the user cancels. The base version does nothing.
        /// </summary>
        public virtual void CancelScreen() { }

        //This function is used to save the report 
        public virtual void SaveReport() { }

        //These are used for QIDebugScreen only
        public virtual void ProgressAddItem(String item) {}
        public virtual void ProgressAddHeading(String heading) {}
        public virtual void ProgressAddHilightedItem(String item) {}

        // Should be overridden in derived classes for resource-intensive kickoff processing
        // (i.e. if this screen is supposed to lead to a another GTableSelectDataWindow, the attach or ISF file
        // loading should be here.  Then the KickOff function should return true when another window should be moved to
        // otherwise, return false and the Wizard software will proceed in a normal fashion

        // For it to work, you must call this function within the constructor:  this.SetLoadHandler()
        public virtual void KickOffRunThread(object obj, EventArgs pa)
        {

        }

        //  Useful if the screen is supposed to autotransition into another screen once its done doing its 
        //      inner processing.  This function will be called when the screen is loaded
        //      This should be called in the constructor if the inherited class is using the KickOffRunThread
        public void SetLoadHandler()
        {
            // The handler is attached to Load, so calling this after the form has loaded has no
            // effect for the current showing.
            this.Load += new System.EventHandler(this.KickOffRunThread);
        }

        // This is exposed for the help button to call into
        public void ShowHelpFromHlpFile()
        {
            // The default page is only logged, then shown like any other page.
            if (helpPage == Help.UseForDefault)
            {
                @global.Logger.Log("Showing default help page");
            }
            Help.Show(helpPage, (int)this.Handle);
        }

        // Optionally, you can overload a help function to use user-created HelpWindows
        // class to display help - there's a basic html outline for use as well...
        public virtual void ShowHelp()
        {
			MessageBox.Show("\n\nHelp text for this screen is not yet available\n\n");
        }

        private void QIScreen_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is only recorded here, never cancelled, so the wizard can tell a closed
            // window apart from CancelPressed.
            WindowClosed = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(QIScreen));
			this.WorkArea = new System.Windows.Forms.Panel();
			this.Buttons = new QUALANIX.GBackNextCancelHelp();
			this.Banner = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// WorkArea
			// 
			this.WorkArea.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.WorkArea.BackColor = System.Drawing.Color.AliceBlue;
			this.WorkArea.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.WorkArea.DockPadding.Bottom = 32;
			this.WorkArea.DockPadding.Top = 46;
			this.WorkArea.Location = new System.Drawing.Point(0, 48);
			this.WorkArea.Name = "WorkArea";
			this.WorkArea.Size = new System.Drawing.Size(576, 376);
			this.WorkArea.TabIndex = 4;
			// 
			// Buttons
			// 
			this.Buttons.BackColor = System.Drawing.Color.LightSteelBlue;
			this.Buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.Buttons.Location = new System.Drawing.Point(0, 424);
			this.Buttons.Name = "Buttons";
			this.Buttons.Size = new System.Drawing.Size(570, 32);
			this.Buttons.TabIndex = 6;
			// 
			// Banner
			// 
			this.Banner.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.Banner.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(3)), ((System.Byte)(67)), ((System.Byte)(138)));
			this.Banner.Image = ((System.Drawing.Image)(resources.GetObject("Banner.Image")));
			this.Banner.Location = new System.Drawing.Point(0, 0);
			this.Banner.Name = "Banner";
			this.Banner.Size = new System.Drawing.Size(776, 46);
			this.Banner.TabIndex = 7;
			this.Banner.TabStop = false;
			// 
			// QIScreen
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(570, 456);
			this.Controls.Add(this.Banner);
			this.Controls.Add(this.Buttons);
			this.Controls.Add(this.WorkArea);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "QIScreen";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Set The Title";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
