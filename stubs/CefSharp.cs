// Stand-in for CefSharp and CefSharp.WinForms (Chromium is not available here): only the members
// QUALANIX calls. The browser control shows the fetched page as plain text and runs no script.
using System;
using System.Net;
using System.Windows.Forms;

namespace CefSharp
{
    public class CefSettings
    {
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized)
            {
                return false;
            }
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public interface IContextMenuParams
    {
    }

    public interface IWebBrowser
    {
        string Address { get; }

        void Load(string url);

        void ExecuteScriptAsync(string script);
    }

    public interface IMenuHandler
    {
        bool OnBeforeContextMenu(IWebBrowser browser, IContextMenuParams parameters);
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly TextBox page;
        private WebClient client;

        public ChromiumWebBrowser(string address)
        {
            page = new TextBox();
            page.Multiline = true;
            page.ReadOnly = true;
            page.ScrollBars = ScrollBars.Both;
            page.WordWrap = false;
            page.Dock = DockStyle.Fill;
            Controls.Add(page);
            Load(address);
        }

        /// <summary>
        /// This stub stores the handler but never calls it, as its text view has no page context
        /// menu; CefSharp calls OnBeforeContextMenu before it shows the browser's context menu.
        /// </summary>
        public IMenuHandler MenuHandler { get; set; }

        public string Address { get; private set; }

        /// <summary>Fetches the page asynchronously; callable from any thread.</summary>
        public void Load(string url)
        {
            Address = url;
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke((Action)(() => Fetch(url)));
                return;
            }
            Fetch(url);
        }

        private void Fetch(string url)
        {
            if (url != Address)
            {
                return;
            }
            // The stub writes this notice into the page text while the download runs; Chromium
            // writes no such notice into a page.
            page.Text = "Loading " + url + " ...";
            if (client != null)
            {
                client.CancelAsync();
            }
            client = new WebClient();
            client.Encoding = System.Text.Encoding.UTF8;
            client.DownloadStringCompleted += OnDownloaded;
            try
            {
                client.DownloadStringAsync(new Uri(url), url);
            }
            catch (Exception ex)
            {
                ShowPage(url, ex.Message);
            }
        }

        /// <summary>Runs nothing: a page shown as text has no script engine.</summary>
        public void ExecuteScriptAsync(string script)
        {
        }

        private void OnDownloaded(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }
            string text = e.Error != null ? e.Error.Message : e.Result;
            ShowPage((string)e.UserState, text);
        }

        private void ShowPage(string url, string text)
        {
            if (IsDisposed || url != Address)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() => ShowPage(url, text)));
                return;
            }
            page.Text = (text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && client != null)
            {
                client.CancelAsync();
                client.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
