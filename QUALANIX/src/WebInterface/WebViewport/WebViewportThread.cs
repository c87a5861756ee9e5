/*
 * Shows the web viewport as a modal dialog and records it globally; when it closes, the main
 * window is closed unless it was started from the web.
 */
using System.Windows.Forms;
using QUALANIX.WebInterface.WebViewport;


namespace QUALANIX.WebInterface.WebViewport
{
    public class WebViewportThread
    {
        public void StartWebViewport()
        {
            WebViewport wv = new WebViewport(null);
            QUALANIX.global._currentWebView = wv;
            wv.FormClosed += new FormClosedEventHandler(FormClosed);
            wv.ShowDialog();
        }

        private void FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!global.MainWindow.isInitfromWeb)
                global.MainWindow.Close();
        }
    }
}
