using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUALANIX.WinQI.DbLoader.StatusUI
{
    /// <summary>
    /// Small modeless window that shows which step of the database load is running.
    /// </summary>
    public class StatusWindow : Form, IProgress
    {
        private readonly Label message = new Label();

        public StatusWindow()
        {
            Text = "Creating database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 80);
            message.Dock = DockStyle.Fill;
            message.TextAlign = ContentAlignment.MiddleCenter;
            message.Text = "Preparing...";
            Controls.Add(message);
        }

        public void ShowNear(IntPtr owner)
        {
            if (owner != IntPtr.Zero)
                Show(NativeWindow.FromHandle(owner));
            else
                Show();
        }

        /// <summary>
        /// Called from the loading thread; the text is set on the window's own thread.
        /// </summary>
        public void Report(string text)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(new Action(() => message.Text = text));
            else
                message.Text = text;
        }
    }
}
