/*
 * Shows help as formatted text in a read-only rich text box with a Close button. A subclass
 * overrides ShowHelp and calls Header, Section and BodyText in order. Each of these appends one
 * line at the end of the box in its own font. OnLoad runs ShowHelp once the form loads and then
 * moves back to the top of the text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX
{
    /// <summary>
    /// A window that shows a page of formatted help text. A subclass writes its text in ShowHelp
    /// with Header, Section and BodyText; ShowHelp runs when the window is first shown.
    /// </summary>
    public class HelpWindow : Form
    {
        protected RichTextBox HelpBox;
        protected Button CloseBtn;

        /// <summary>
        /// Header lines use 12-point bold, section titles 10-point bold and body text 10-point
        /// regular.
        /// </summary>
        private Font HeaderFont = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);
        private Font SectionFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
        private Font BodyFont = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);

        public HelpWindow()
        {
            this.HelpBox = new RichTextBox();
            this.CloseBtn = new Button();
            this.SuspendLayout();

            this.HelpBox.BackColor = Color.White;
            this.HelpBox.ReadOnly = true;
            this.HelpBox.Location = new Point(8, 8);
            this.HelpBox.Size = new Size(576, 412);
            this.HelpBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.HelpBox.TabIndex = 0;

            this.CloseBtn.Text = "Close";
            this.CloseBtn.Location = new Point(509, 428);
            this.CloseBtn.Size = new Size(75, 23);
            this.CloseBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.CloseBtn.TabIndex = 1;
            this.CloseBtn.Click += new EventHandler(this.CloseBtn_Click);

            this.ClientSize = new Size(592, 459);
            this.Controls.Add(this.HelpBox);
            this.Controls.Add(this.CloseBtn);
            // Escape presses Close, so the window closes either way.
            this.CancelButton = this.CloseBtn;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Help";
            this.ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowHelp();
            // Appending leaves the caret at the end of the text; resetting it and scrolling shows
            // the page from its first line.
            this.HelpBox.SelectionStart = 0;
            this.HelpBox.ScrollToCaret();
        }

        /// <summary>
        /// Writes the help text; the base window has none.
        /// </summary>
        protected virtual void ShowHelp()
        {
        }

        protected void Header(string text)
        {
            Append(text + "\n", HeaderFont);
        }

        protected void Section(string text)
        {
            Append(text + "\n", SectionFont);
        }

        protected void BodyText(string text)
        {
            Append(text + "\n", BodyFont);
        }

        private void Append(string text, Font font)
        {
            // The selection is moved to the end before the font is set, so the font applies to the
            // text appended next and earlier lines keep theirs.
            this.HelpBox.SelectionStart = this.HelpBox.TextLength;
            this.HelpBox.SelectionFont = font;
            this.HelpBox.AppendText(text);
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
