using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
///
/// ProgressPanel
///     Displays a list of "big" labels.  We change the color to indicate the
///     the currently selected item.
///
public class GWizardProgress : UserControl 
{
	/// <summary>
	/// Labels stack downward from labelLoc (3,32). Each item moves down YSpacing (22); each heading
	/// adds HeadingYSpacing (12) before and YSpacing after. Example: first item at y=32, a
	/// following heading at y=66.
	/// </summary>
	private System.Windows.Forms.Label TitleLabel;
		private System.ComponentModel.Container components = null;


	public GWizardProgress()
	{
	// This call is required by the Windows.Forms Designer.
		InitializeComponent();
      //
      // Overide the label with the property values passed in.
      //
      TitleLabel.Font = new System.Drawing.Font("Impact", 10.0f, 
            FontStyle.Underline, GraphicsUnit.Point, ((System.Byte)(0)));

		TitleLabel.ForeColor = HeadingColor;
	}




    //
    // add a heading
    //
    public void Heading(string text)
    {
		Label t = new Label();
		labelLoc.Y += HeadingYSpacing;
		t.Size = labelsize;
		t.ForeColor = HeadingColor;
		t.Font = HeadingFont;
		t.Text = text;
		t.Parent = this;
		t.Show();
		t.Location = labelLoc;
		labelLoc.Y += YSpacing;
    }

    //
    // add a label
    //
    public void MenuItem(string text)
    {

		Label t = new Label();
		t.Size = labelsize;
		// Items are numbered from 1 by count. Headings are not counted, so numbering continues
		// across them.
		t.Text = (1+items.Count) + ". " + text;
		t.Parent = this;
		t.Show();
		t.Location = labelLoc;
		t.ForeColor = ItemColor;
		t.Font = ItemFont;
		items.Add(t);
		labelLoc.Y += YSpacing;
    }

	//
	// add a highlighted label
	//
	public void MenuItemHighlighted(string text)
	{
		Label t = new Label();
		t.Size = labelsize;
		t.Text = (1+items.Count) + ". " + text;
		t.Parent = this;
		t.Show();
		t.Location = labelLoc;
		t.ForeColor = SelectedColor;
		t.Font = ItemFont;
		items.Add(t);
		labelLoc.Y += YSpacing;
	}

	//
	// Because these are controls we clean up when destroyed.
	//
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

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
			this.TitleLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// TitleLabel
			// 
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.TitleLabel.ForeColor = System.Drawing.Color.Navy;
			this.TitleLabel.Location = new System.Drawing.Point(16, 8);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.TabIndex = 0;
			this.TitleLabel.Text = "Wizard Screens";
			// 
			// GWizardProgress
			// 
			this.BackColor = System.Drawing.Color.LightSteelBlue;
			this.Controls.Add(this.TitleLabel);
			this.Name = "GWizardProgress";
			this.Size = new System.Drawing.Size(136, 296);
			this.ResumeLayout(false);

	}
	#endregion


	#region Add Items
		/// <summary>
		/// Only item labels are kept here. Headings are placed but not tracked.
		/// </summary>
		ArrayList items = new ArrayList();
		int YSpacing = 22;
		int HeadingYSpacing = 12;

		Point labelLoc = new Point(3,32);
		Size labelsize = new Size(150,19);
		Font HeadingFont = new Font("Impact", 8, FontStyle.Underline);
		Font ItemFont = new Font("Impact", 9, FontStyle.Regular);

		Color HeadingColor = Color.SlateBlue;
		Color SelectedColor = Color.DarkRed;
		Color ItemColor = Color.DarkSlateBlue;
	#endregion
}

}
