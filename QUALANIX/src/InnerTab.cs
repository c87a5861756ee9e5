/*
 * Shows one inner tab of indicator choices: a checked list of Indicator objects under a select-all
 * box, placed in an OuterTab's nested TabControl. Each Indicator's isSelected is the stored state.
 * List checks are copied into it on ItemCheck and copied back from it when the tab's visibility
 * changes. A static guard stops check changes made in code from re-entering the handlers, and the
 * owning window's count display is refreshed after each batch.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace QUALANIX
{
    public class InnerTab : TabPage
    {
        public static Font regularFont = new Font("Microsoft Sans Serif", 10, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        public static Font boldFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        /// <summary>
        /// Shared by every InnerTab. It is set while code changes check states, so the events those
        /// changes raise do no cascading work.
        /// </summary>
        private static bool disableEventHandlers = false;

        public CheckedListBox indicatorCheckBoxes;
        public CheckBox checkAll;
        public CheckBox checkAllOnSelectAllTab;
        private WSelectIndicators win;
        public InnerTab(String level2, OuterTab outer, WSelectIndicators win)
        {
            this.win = win;
            BackColor = Color.AliceBlue;
            Location = new System.Drawing.Point(4, 25);
            Name = "AllIndicatorsTab";
            // Needs the OuterTab's nested TabControl to exist already; setting Parent adds this
            // page to it.
            Size = outer.control.ClientRectangle.Size - new Size(12, 15);
            TabIndex = 0;
            Text = level2;
            Parent = outer.control;
            Font = regularFont;
            Show();

            indicatorCheckBoxes = new CheckedListBox();
            indicatorCheckBoxes.Parent = this;
            indicatorCheckBoxes.CheckOnClick = true;
            indicatorCheckBoxes.ColumnWidth = indicatorCheckBoxes.Width - 20;
            indicatorCheckBoxes.BackColor = Color.AliceBlue;
            indicatorCheckBoxes.Size = ClientSize - new Size(20, 40);
            indicatorCheckBoxes.Location = new System.Drawing.Point(20, 30);
            indicatorCheckBoxes.BorderStyle = System.Windows.Forms.BorderStyle.None;
            indicatorCheckBoxes.ItemCheck += new ItemCheckEventHandler(this.list_ItemCheck);
            indicatorCheckBoxes.Show();
            checkAll = new CheckBox();
            checkAll.Text = "Select All " + level2;
            checkAll.Parent = this;
            checkAll.Location = new System.Drawing.Point(20, 10);
            checkAll.Font = boldFont;
            checkAll.Size = new Size(ClientSize.Width - 20, 15);
            checkAll.Show();
            checkAll.CheckedChanged += new EventHandler(this.ToggleAll);
            VisibleChanged += new EventHandler(this.InnerTab_Paint);
        }

        public void Add(Indicator ind)
        {
            // The item is added unchecked whatever its isSelected says; the next visibility change
            // brings the check mark into line.
            indicatorCheckBoxes.Items.Add(ind);
        }

        public void ToggleAll(object sender, EventArgs args)
        {
            if (!disableEventHandlers)
            {
                // Each SetItemChecked below still raises ItemCheck, so checkItem stores every new
                // state but skips its recount.
                disableEventHandlers = true;
                for (int i = 0; i < indicatorCheckBoxes.Items.Count; i ++)
                {
                    indicatorCheckBoxes.SetItemChecked(i, checkAll.Checked);
                }
                win.UpdateIndicatorCountDisplay();
                disableEventHandlers = false;
            }
        }

        /// <summary>
        /// Needs checkAllOnSelectAllTab to be assigned. It sets isSelected without touching this
        /// list's check marks, which InnerTab_Paint resyncs later.
        /// </summary>
        public void OtherAllCheckChanged(object sender, EventArgs args)
        {
            if (!disableEventHandlers)
            {
                disableEventHandlers = true;
                foreach (Indicator c in indicatorCheckBoxes.Items)
                {
                    c.isSelected = (checkAllOnSelectAllTab.Checked);
                }
                win.UpdateIndicatorCountDisplay();
                disableEventHandlers = false;
            }
        }

        private void checkItem(int index, bool newstate)
        {
            ((Indicator)indicatorCheckBoxes.Items[index]).isSelected = newstate;
            if (!disableEventHandlers)
            {
                disableEventHandlers = true;
                bool newcheck = true;
                for (int i = 0; i < indicatorCheckBoxes.Items.Count; i++)
                {
                    // The changing item is skipped because ItemCheck fires before its mark
                    // changes. Example: with items 0 and 2 checked and item 1 being checked, the
                    // loop leaves true, and true AND true checks the box.
                    if (i != index && !indicatorCheckBoxes.GetItemChecked(i))
                    {
                        newcheck = false;
                    }
                }
                newcheck &= newstate;
                if (checkAll.Checked != newcheck)
                {
                    // While the guard is set, the CheckedChanged this raises skips ToggleAll.
                    checkAll.Checked = newcheck;
                }
                win.UpdateIndicatorCountDisplay();
                disableEventHandlers = false;
            }
        }

        void list_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // During ItemCheck the old state is still reported, so its negation is the new one.
            bool newstate = !indicatorCheckBoxes.GetItemChecked(e.Index);
            checkItem(e.Index, newstate);
        }

        /// <summary>
        /// Judges from isSelected, not from the check marks; an empty list counts as all selected.
        /// </summary>
        public void updateSelectAll() //checks checkAll and checkAllOnSelectAllTab if all of their tab is selected.
        {
            if (!disableEventHandlers)
            {
                disableEventHandlers = true;
                bool v = true;
                foreach (Indicator i in indicatorCheckBoxes.Items)
                {
                    if (!i.isSelected)
                    {
                        v = false;
                        break;
                    }
                }
                checkAll.Checked = v;
                if (checkAllOnSelectAllTab != null)
                    checkAllOnSelectAllTab.Checked = v;
                win.UpdateIndicatorCountDisplay();
                disableEventHandlers = false;
            }
        }

        public void InnerTab_Paint(object sender, EventArgs e) //for redrawing after a back action
        {
            for (int i = 0; i < indicatorCheckBoxes.Items.Count; i++)
            {
                Indicator ind = (Indicator)indicatorCheckBoxes.Items[i];
                // Only items that differ are set. With the guard clear, each one raises
                // checkItem's full recount.
                if (ind.isSelected != indicatorCheckBoxes.GetItemChecked(i))
                {
                    indicatorCheckBoxes.SetItemChecked(i, ind.isSelected);
                }
            }
            updateSelectAll();
        }
    }
}
