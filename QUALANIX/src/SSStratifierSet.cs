/*
 * A user control whose group box holds an ordered stack of stratifier labels, kept in StratLabels.
 * A drop on the box appends the dragged stratifier, and a drop on an existing label inserts it
 * before that label. InsertBefore either moves an entry already in the list or creates a new one.
 * RedrawStrats then lays the labels out as a staircase, grows the control to fit, and asks the
 * owning window to rearrange its sets when the height changes. GetStrats returns the names in list
 * order.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// Summary description for SSStratifierSet.
    /// </summary>
    public class SSStratifierSet : System.Windows.Forms.UserControl
    {

        public static Font regularFont = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
        public static Font boldFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
        public static Size StratSize = new Size(150, 25);

        public static Point InitialPoint = new Point(15, 25);
        public static Point StratIndent = new Point(15, 40);
        public static int ExtraSpaceY = 50;

        public static Color StratBg = Color.LightGray;
        public static Color StratFg = Color.Black;
        public static Color NormalForeColor = Color.Blue;

        /// <summary>
        /// Used both as the vertical gap in pixels and as the largest number of stratifiers a set
        /// may hold.
        /// </summary>
        private const int stratSpacing = 10;

        public System.Windows.Forms.GroupBox Box;
        private string OldMessage;
        private WSelectStratifiers window;

        private System.Windows.Forms.Label Placeholder;
        private System.ComponentModel.Container components;

        public string target;

        public ArrayList StratLabels;

        public SSStratifierSet(string name, WSelectStratifiers window)
        {
            InitializeComponent();
            this.window = window;
            Box.Text = name;
            StratLabels = new ArrayList();

            // InitializeComponent makes both the control and Box 400 by 150, and RedrawStrats
            // keeps them the same size afterwards.
            Box.Size = Size;
            Box.AllowDrop = true;
            Box.DragDrop += new DragEventHandler(SSS_DragDrop);
            Box.DragEnter += new DragEventHandler(SSS_DragEnter);
            Box.DragLeave += new EventHandler(SSS_DragLeave);
        }

        public SSStratifierSet(string name, WSelectStratifiers window, string target)
        {
            InitializeComponent();
            this.window = window;
            Box.Text = name;
            StratLabels = new ArrayList();

            Box.Size = Size;
            Box.AllowDrop = true;
            Box.DragDrop += new DragEventHandler(SSS_DragDrop);
            Box.DragEnter += new DragEventHandler(SSS_DragEnter);
            Box.DragLeave += new EventHandler(SSS_DragLeave);

            this.target = target;

        }

        public void AddStratifier(string name)
        {
            InsertBefore(name, null);
        }

        public void InsertBefore(string stratToInsert, string stratToInsertBefore)
        {
            // Inserting a name before itself, or appending the name already last, changes nothing.
            if (stratToInsert == stratToInsertBefore) return;
            if ((null == stratToInsertBefore) && (StratLabels.Count > 0) &&
                (((SSStratifier)StratLabels[StratLabels.Count - 1]).Text == stratToInsert))
            {
                return;
            }

            SSStratifier strat = null;
            // remove this one from its current position - we'll repair it.
            for (int i = 0; i < StratLabels.Count; i++)
            {
                // Entries match by displayed text, so a name already in the set is moved, not
                // duplicated.
                if (((SSStratifier)StratLabels[i]).Text == stratToInsert)
                {
                    strat = (SSStratifier)StratLabels[i];
                    StratLabels.RemoveAt(i);
                    break;
                }
            }

            // A moved entry was just removed, so the limit only stops a new name when ten are
            // already present.
            if (StratLabels.Count >= stratSpacing)
            {
                MessageBox.Show("Cannot add another stratifier."
                  + "  You already have the maximum number ("
                  + stratSpacing
                  + ")");
                return;
            }

            if (strat == null)
            {
                // create the new ssstratifier
                strat = new SSStratifier(this, stratToInsert, -1);
            }
            if (stratToInsertBefore == null)
            {
                StratLabels.Add(strat);
            }
            else
            {
                // Inserts before the first entry whose text matches.
                for (int i = 0; i < StratLabels.Count; i++)
                {
                    if (((SSStratifier)StratLabels[i]).Text == stratToInsertBefore)
                    {
                        StratLabels.Insert(i, strat);

                        break;
                    }
                }
            }
            RedrawStrats();
        }

        public void RemoveStrat(SSStratifier strat)
        {
            for (int i = 0; i < StratLabels.Count; i++)
            {
                // Matches by reference, then disposes the label and re-lays out the rest. An
                // unknown label is ignored.
                if (strat == StratLabels[i])
                {
                    StratLabels.RemoveAt(i);
                    strat.Dispose();
                    RedrawStrats();
                    return;
                }
            }
        }

        private void RedrawStrats()
        {

            int OldHeight = Height;
            SuspendLayout();
            Point p = InitialPoint;
            // Each label goes one label height plus 10 down and 15 right of the one before. With
            // 23-pixel labels, they sit at (15, 25), (30, 58) and (45, 91).
            for (int i = 0; i < StratLabels.Count; i++)
            {
                SSStratifier strat = (SSStratifier)StratLabels[i];
                strat.Location = p;
                p.Y += strat.Height + stratSpacing;
                p.X += StratIndent.X;
                strat.UnHighlightForInsert();
            }

            // The placeholder goes in the next staircase slot. With no stratifiers it stays at
            // (15, 25), giving a height of 48 + 25 + 50 = 123.
            Placeholder.Location = p;
            int lastyplusone = Placeholder.Location.Y + Placeholder.Height;
            Size = new Size(Size.Width, lastyplusone + InitialPoint.Y + ExtraSpaceY);
            Box.Size = Size;
            ResumeLayout();
            // Only a change in height makes the window re-arrange its sets.
            if (Height != OldHeight)
            {
                window.ArrangeSets();
            }
        }

        // drag and drop stuff

        private void SSS_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Saves the placeholder text so that Restore can put it back after the drag leaves or
            // drops.
            OldMessage = Placeholder.Text;
            Placeholder.Text = "Add/move stratifier to the bottom";
            Placeholder.ForeColor = Color.Red;
            e.Effect = DragDropEffects.Move;
            (sender as GroupBox).ForeColor = Color.Red;
        }

        //get whole list of stratifiers of one set
        public string[] GetStrats()
        {
            if (StratLabels.Count == 0)
            {
                // An empty set returns null, not an empty array.
                return null;
            }
            String[] arr = new String[StratLabels.Count];
            for (int i = 0; i < StratLabels.Count; i++)
            {
                arr[i] = ((SSStratifier)StratLabels[i]).Text;
            }
            return arr;
        }
        private void Restore(GroupBox gg)
        {
            gg.ForeColor = NormalForeColor;
            Placeholder.Text = OldMessage;
            Placeholder.ForeColor = Color.Black;
        }

        private void SSS_DragLeave(object sender, System.EventArgs e)
        {
            GroupBox gb = (sender as GroupBox);
            Restore(gb);
        }

        private void SSS_DragDrop(object sender, DragEventArgs e)
        {
            GroupBox gb = (sender as GroupBox);
            Restore(gb);
            try
            {
                // A drop whose data is not an SSStratifier raises NullReferenceException here, and
                // the catch logs it.
                string text = (e.Data.GetData(typeof(SSStratifier)) as SSStratifier).Text;
                AddStratifier(text);
            }
            catch (Exception exp)
            {
                global.Logger.ShowError("Error dropping a stratifier",
                  exp);
            }
        }


        public void strat_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;

            // I don't know why I can't dig down deeper to find my ParentParent and
            // turn it red...
            (sender as SSStratifier).HighlightForInsert();
        }

        public void strat_DragLeave(object sender, System.EventArgs e)
        {
            (sender as SSStratifier).UnHighlightForInsert();
        }

        public void strat_DragDrop(object sender, DragEventArgs e)
        {
            SSStratifier result = (sender as SSStratifier);
            result.UnHighlightForInsert();
            try
            {
                SSStratifier strat = (e.Data.GetData(typeof(SSStratifier)) as SSStratifier);
                // Dropping a label onto itself does nothing, because InsertBefore returns when
                // both names are equal.
                InsertBefore(strat.Text, result.Text);
            }
            catch (Exception exp)
            {
                global.Logger.ShowError(exp);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Box = new System.Windows.Forms.GroupBox();
            this.Placeholder = new System.Windows.Forms.Label();
            this.Box.SuspendLayout();
            this.SuspendLayout();
            // 
            // Box
            // 
            this.Box.Controls.Add(this.Placeholder);
            this.Box.ForeColor = System.Drawing.Color.Blue;
            this.Box.Location = new System.Drawing.Point(0, 0);
            this.Box.Name = "Box";
            this.Box.Size = new System.Drawing.Size(400, 150);
            this.Box.TabIndex = 0;
            this.Box.TabStop = false;
            this.Box.Text = " Stratifier Set #";
            // 
            // Placeholder
            // 
            this.Placeholder.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Placeholder.ForeColor = System.Drawing.Color.Black;
            this.Placeholder.Location = new System.Drawing.Point(8, 48);
            this.Placeholder.Name = "Placeholder";
            this.Placeholder.Size = new System.Drawing.Size(224, 23);
            this.Placeholder.TabIndex = 0;
            this.Placeholder.Text = "Drag in the next level of stratification";
            // 
            // SSStratifierSet
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.Box);
            this.Name = "SSStratifierSet";
            this.Size = new System.Drawing.Size(400, 150);
            this.Box.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
