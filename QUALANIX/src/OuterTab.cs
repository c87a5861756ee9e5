/*
 * Creates a top-level tab page that holds its own multiline TabControl, exposed as control.
 * InnerTab pages are parented into that control and take their size from it.
 */
using System.Windows.Forms;
using System.Drawing;

namespace QUALANIX
{
    public class OuterTab : TabPage
    {
        public string tabtext;
        public TabControl control;
        public OuterTab(string level1, TabControl parent)
        {
            tabtext = level1;
            BackColor = Color.AliceBlue;
            Location = new System.Drawing.Point(4, 25);
            Name = "AllIndicatorsTab";
            Size = parent.ClientRectangle.Size - new Size(6, 30);
            TabIndex = 0;
            Text = level1;
            Parent = parent;
            Show();

            
            // Fills the page from its top-left corner at the page's own size; Multiline lets many
            // inner tabs wrap into rows.
            control = new System.Windows.Forms.TabControl();
            control.Appearance = System.Windows.Forms.TabAppearance.Normal;
            control.ItemSize = new System.Drawing.Size(72, 21);
            control.Location = new System.Drawing.Point(0, 0);
            control.Multiline = true;
            control.Name = tabtext + "MainTabControl";
            control.SelectedIndex = 0;
            control.Size = Size;
            control.TabIndex = 1;
            control.Parent = this;
        }
    }
}
