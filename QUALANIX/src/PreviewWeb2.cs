/*
 * Defines a wizard screen that only lays out its inherited work area, button bar and banner in a
 * fixed 490 by 432 client area.
 */
namespace QUALANIX
{
	using System.Windows.Forms;
	using System.Drawing.Printing;
	using System.Web.Services.Protocols;
	using System.Web.Security;

	using Microsoft.Win32;
	using QUALANIX.WinQI.Common;


	/// <summary>
	/// Summary description for PreviewWeb2.
	/// </summary>
	public class PreviewWeb2 : GWizardScreen
	{

		#region Common Variables

		private System.ComponentModel.IContainer components;

		#endregion

		#region Constructor, Dispose, etc...
		public PreviewWeb2()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Heights tile vertically: work area from 46 to 400, then the 32-pixel button bar to 432.
		/// </summary>
		private void InitializeComponent()
		{

			WorkArea.Dock = System.Windows.Forms.DockStyle.None;
			WorkArea.DockPadding.All = 46;

			WorkArea.Location = new System.Drawing.Point(0, 46);
			WorkArea.Name = "WorkArea";
			WorkArea.Size = new System.Drawing.Size(490, 354);

			Buttons.Location = new System.Drawing.Point(0, 400);
			Buttons.Name = "Buttons";
			Buttons.Size = new System.Drawing.Size(490, 32);

			Banner.Name = "Banner";

			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(490, 432);
			this.Name = "BlankWizardWindow";
			this.Text = "Dont Use This";
        }

        #endregion
	}
}
