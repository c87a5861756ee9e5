/*
 * Shows the application's web UI in an embedded Chromium browser inside a Windows Forms window,
 * loading pages from a local web server. The constructor publishes the form through the static
 * Instance and global state. RenderUI adds the browser once the form loads. Closing the form stops
 * the server, shuts down Chromium and exits the application, but only when this viewport is the
 * entry point.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using QUALANIX.WebInterface.WebServer;
using CefSharp.WinForms;
using QUALANIX.Business;

namespace QUALANIX.WebInterface.WebViewport
{

    public class WebViewport : Form
    {
        private ChromiumWebBrowser web_view;
        private IContainer components;
        public LogWindow Logger;
        public string[] args;

        public static WebViewport Instance { get; private set; }

        public WebViewport(string[] args)
        {
            Instance = this;
            InitializeComponent();
            Load += RenderUI;
            FormClosed += WebViewport_FormClosed;
            global.Logger = this.Logger;
            // True when there is no main window, or when the main window was initialized from the
            // web. In that case this form becomes the current web view.
            if (global.MainWindow == null || global.MainWindow != null && global.MainWindow.isInitfromWeb == true)
            {
                global._currentWebView = this;
                // Debug command-line options are the fallback; a non-null constructor argument
                // replaces them.
                if (this.args == null && debug.CommandLineOptions != null)
                {
                    this.args = debug.CommandLineOptions;
                }
                if (args != null)
                {
                    this.args = args;
                }
            }


        }

        internal void RenderUI(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
            // Without an initialized Cef runtime no browser is created, so the form stays empty
            // and webBrowser returns null.
            if (CefSharp.Cef.IsInitialized == true)
            {
                var settings = new Settings();
                string url = string.Format("http://localhost:{0}/ui/index.html#/{1}", settings.GetPortNumber(), global.startPage);
                web_view = new ChromiumWebBrowser(url);
                web_view.Dock = DockStyle.Fill;
                this.Controls.Add(web_view);
                web_view.MenuHandler = new CustomMenuHandler();
            }
            WindowState = FormWindowState.Maximized;
        }


        public ChromiumWebBrowser webBrowser()
        {
            return this.web_view;
        }

        private void WebViewport_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Same entry-point test as the constructor; the server is stopped before Cef is shut
            // down and the application exits.
            if (global.MainWindow == null || global.MainWindow != null && global.MainWindow.isInitfromWeb == true)
            {
                if (StartWebServer.current_simpleWebServer != null)
                {
                    StartWebServer.current_simpleWebServer.Stop();
                }
                CefSharp.Cef.Shutdown();
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates Logger, which the constructor copies into global.Logger right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebViewport));
            this.SuspendLayout();
            // 
            // WebViewport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 711);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WebViewport";
            this.Text = string.Format("QUALANIX Quality Indicators - QUALANIX QI {0}, {1}", global.ReleaseVersionLabel, "ICD-10-CM/PCS (Non-Risk Adjusted)");
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
            Logger = new LogWindow();
        }
    }
}
