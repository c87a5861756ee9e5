/*
 * A label for one stratifier that the user can drag between places in the stratifier selection
 * window. One constructor makes a free-standing label, draggable only when enabled, with a tooltip
 * giving its number of distinct values. The other places the label inside an SSStratifierSet's
 * group box and routes drops on it to that set's handlers. Each label owns a thin marker label
 * that shows where a dropped stratifier would be inserted, and LocationChanged keeps the marker in
 * place. A left-button drag carries the label itself as the drag data.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Drawing;
namespace QUALANIX
{
    /// <summary>
    /// Each stratifier.
    /// </summary>
    public class SSStratifier : System.Windows.Forms.Label
    {

        public static Font regularFont = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
        public static Font boldFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
        public static Size StratSize = new Size(185, 23);
        public static Color StratBg = Color.LightGray;
        public static Color HighlightColor = Color.LightYellow;
        /// <summary>
        /// Offset of the insertion marker from the stratifier's top-left corner: 5 pixels left and
        /// 10 pixels up.
        /// </summary>
        public static Point positionOfInsertionPoint = new Point(-5, -10);

        /// <summary>
        /// Null for a free-standing label. IsInAStratGroup tests this.
        /// </summary>
        public SSStratifierSet Set;

        // used to show an insertion point
        public System.Windows.Forms.Label newStratMarker;

        // Display name of stratifier
        public string name;

        // id of stratifier - if applicable
        public int id;

        public bool _enableDrag;
 
        public string feedbackmsg;

        public SSStratifier(string strat, int id, bool enabled, int numVals)
        {
            SuspendLayout();
            _enableDrag = enabled;
            if (enabled)
            {
                BackColor = Color.LightGray;
            }
            BorderStyle = BorderStyle.FixedSingle;
            Name = "Strat";
            Size = StratSize;
            TabIndex = 0;
            Show();

            name = strat;
            this.id = id;
            Text = strat;
            Font = regularFont;
            Show();
            MakeMarker();

            if (enabled)
            {
                ToolTip toolTip = new ToolTip();
                // A negative numVals means the count is unknown, so the tooltip names only the
                // stratifier.
                if (numVals >= 0)
                {
                    feedbackmsg = "Stratifier " + name + " has " + numVals + " distinct values in your data.";
                    toolTip.SetToolTip(this, "Stratifier " + name + " has " + numVals + " distinct values in your data.");
                }
                else
                {
                    feedbackmsg = "Stratifier " + this.name;
                    toolTip.SetToolTip(this, "Stratifier " + this.name);
                }
                // Only enabled labels get drag handlers, so a disabled one cannot be dragged.
                MouseDown += new MouseEventHandler(ST_MouseDown);
                QueryContinueDrag += new QueryContinueDragEventHandler(ST_QueryContinueDrag);
                MouseUp += new MouseEventHandler(ST_MouseUp);
                MouseMove += new MouseEventHandler(ST_MouseMove);
                GiveFeedback += new GiveFeedbackEventHandler(ST_GiveFeedback);

            }
            else
            {
                // if it is not enabled, just have a WhatsThis tooltip
                ToolTip toolTip = new ToolTip();
                toolTip.SetToolTip(this, "Your input data mapping does not include data for this stratifier.");
                feedbackmsg = "Your input data mapping does not include data for this stratifier.";

            }
        }

        public SSStratifier(SSStratifierSet Set, string name, int id)
        {
            this.SuspendLayout();
            BackColor = Color.LightGray;
            BorderStyle = BorderStyle.FixedSingle;
            this.Name = "Strat";
            Size = StratSize;
            this.TabIndex = 0;
            Show();

            this.name = name;
            this.id = id;
            this.Set = Set;
            // Parent is set before MakeMarker, so the marker joins the same group box as this
            // label.
            Parent = Set.Box;

            Text = name;
            Font = regularFont;
            ForeColor = Color.Black;
            MakeMarker();

            MouseDown += new MouseEventHandler(ST_MouseDown);
            QueryContinueDrag += new QueryContinueDragEventHandler(ST_QueryContinueDrag);
            MouseUp += new MouseEventHandler(ST_MouseUp);
            MouseMove += new MouseEventHandler(ST_MouseMove);
            GiveFeedback += new GiveFeedbackEventHandler(ST_GiveFeedback);

            AllowDrop = true;
            // Drops on this label go to the set, which inserts the dragged stratifier before this
            // one.
            DragDrop += new DragEventHandler(Set.strat_DragDrop);
            DragEnter += new DragEventHandler(Set.strat_DragEnter);
            DragLeave += new EventHandler(Set.strat_DragLeave);
        }

        public void MakeMarker()
        {
            newStratMarker = new Label();
            newStratMarker.Size = new Size(300, 3);
            newStratMarker.BorderStyle = BorderStyle.FixedSingle;
            newStratMarker.Parent = Parent;
            newStratMarker.Visible = false;
            // Re-positions the marker whenever this label moves, as it does during RedrawStrats.
            LocationChanged += new EventHandler(SSStratifier_LocationChanged);
        }


        public void HighlightForInsert()
        {
            newStratMarker.Visible = true;
        }

        public void UnHighlightForInsert()
        {
            newStratMarker.Visible = false;
        }

        public bool IsInAStratGroup()
        {
            return (null != Set);
        }

        public void UnHighlight()
        {
            BackColor = StratBg;
            UnHighlightForInsert();
        }

        private void ST_MouseDown(object sender, MouseEventArgs e)
        {
            (sender as Label).BackColor = HighlightColor;
        }

        private void ST_MouseUp(object sender, MouseEventArgs e)
        {
            SSStratifier s = (sender as SSStratifier);
            UnHighlight();
            s.UnHighlightForInsert();
            this.UnHighlightForInsert();
        }

        private void ST_MouseMove(object sender, MouseEventArgs e)
        {
            Label src = (sender as Label);
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // DoDragDrop returns only when the drag ends. The label itself is the data, which
                // drop handlers read back with GetData(typeof(SSStratifier)).
                src.DoDragDrop(sender, DragDropEffects.Move);
            }
        }

        private void ST_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // This is what really undoes the highlight in all cases. It's called
            // when a drag ends.
            if (e.Action == DragAction.Cancel || e.Action == DragAction.Drop)
            {
                UnHighlight();
            }
        }

        private void ST_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Use the default cursor - you can put in something else.
            e.UseDefaultCursors = true;
        }

        private void SSStratifier_LocationChanged(object sender, EventArgs e)
        {
            // A stratifier at (30, 75) gets its marker at (25, 65), just above its top edge.
            newStratMarker.Location = new System.Drawing.Point(Location.X + positionOfInsertionPoint.X, Location.Y + positionOfInsertionPoint.Y);
        }
    }
}
