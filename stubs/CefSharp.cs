// Stand-in for CefSharp and CefSharp.WinForms (Chromium is not available here): only the members
// QUALANIX calls. The browser control shows the fetched page as plain text and runs no script.
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace CefSharp
{
    public class CefSettings
    {
        public int RemoteDebuggingPort { get; set; }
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
        private readonly List<string> executedScripts = new List<string>();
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

        public IMenuHandler MenuHandler { get; set; }

        public string Address { get; private set; }

        /// <summary>
        /// The text of the page last shown (or the error of its fetch).
        /// </summary>
        public string PageText
        {
            get { return page.Text; }
        }

        /// <summary>
        /// Every script the program asked this browser to run, in order. None is run.
        /// </summary>
        public IList<string> ExecutedScripts
        {
            get
            {
                lock (executedScripts)
                {
                    return executedScripts.ToArray();
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread when a fetch started by Load has finished or failed.
        /// </summary>
        public event EventHandler PageLoaded;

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

        public void ExecuteScriptAsync(string script)
        {
            lock (executedScripts)
            {
                executedScripts.Add(script);
            }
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
            if (PageLoaded != null)
            {
                PageLoaded(this, EventArgs.Empty);
            }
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
