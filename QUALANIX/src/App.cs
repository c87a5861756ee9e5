// QUALANIXApp.App.cs

using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using QUALANIX.WinQI.DbLoader;
using QUALANIX.WinQI.Common;
using QUALANIX.WebInterface.WebServer;
using QUALANIX.WebInterface.WebViewport;
using QUALANIX.Business;
using QUALANIX.Models;
using CefSharp;

namespace QUALANIX
{
    public class App
    {
        #region Main Method

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            #region Determine the execution type and initialize accordingly
            // By default, start the WinQI GUI
            string type = "gui";

            // If the execution type is provided, change accordingly (if the value is valid)
            if (args.Length > 0)
                type = (args[0] == "-automationfile") ? args[0] : "gui";

            // Console mode attaches to a console or opens one before the instance check, so the
            // duplicate-instance message below has somewhere to print.
            if (type != "gui")
            {
                // Determine the process we were called from inorder to decide whether to use Cmd or Powershell for the output console
                int pid;
                // Without the Windows console API (not on Windows) the process keeps the console
                // it was started from.
                try
                {
                // Uses the foreground window's process as the launching shell. If the shell is
                // hosted by conhost, neither name matches and a new console is created.
                Win32.GetWindowThreadProcessId(Win32.GetForegroundWindow(), out pid);
                // This gets the Cmd process if it was used, if it was Powershell, then this will return a Win console process (conhost)
                Process p = Process.GetProcessById(pid);

                // If the process is cmd or powershell, then attach to the console, otherwise, create a new one
                if (p.ProcessName == "cmd" || p.ProcessName == "powershell")
                    Win32.AttachConsole(p.Id);
                else
                    // Create a console to display information coming from automation
                    Win32.AllocConsole();
                }
                catch (Exception) { }
            }
            
            // Get the process
            Process curProcess = Process.GetCurrentProcess();
            // Set up a global lock for the application to avoid multiple instances trying to access the same data
            // There isn't really anything we can do if this fails, so just close the application
            mutex = new Mutex(true, "qualanix", out Boolean createdNew);
            // The named mutex is held for the life of the process. The GUI and automation use the
            // same name, so neither can run while the other is active.
            if (!createdNew)
            {
                // Brings the window of the running instance to the front. An instance with no main
                // window passes a zero handle.
                Process[] instances = Process.GetProcessesByName("qualanix");
                for (int i = 0; i < instances.Length; i++)
                    if (instances[i].Id != curProcess.Id)
                        SwitchToThisWindow(instances[i].MainWindowHandle, true);
             
                // Only GUI mode shows a message box. Console mode writes to the console attached
                // above, so an unattended run never blocks on a dialog.
                if (type == "gui")
                {
                    MessageBox.Show("Another WinQI instance (either the GUI or an automation process) is currently active. " +
                    "Only one WinQI instance can be active at a time. Please close the other instance or wait for it to " +
                    "finish running, and then try again.", 
                    "WinQI Instance Already Active", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                } 
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("");
                    Console.WriteLine("###############################################################################");
                    Console.WriteLine(" Another WinQI instance (either the GUI or an automation process) is currently ");
                    Console.WriteLine(" active. Only one WinQI instance can be active at a time. Please close the ");
                    Console.WriteLine(" other instance or wait for it to finish running, and then try again.");
                    Console.WriteLine("###############################################################################");
                    Console.ForegroundColor = ConsoleColor.White;
                }
                // Exits before the web server or CEF starts, so a second instance never starts its
                // own server.
                return;
            }

            // Create an instance of the App class
            App app = new App();

            #region Start the API
            // The web server starts on a background worker before either mode runs, so it is
            // available to both the GUI and automation.
            app.StartApi();
            #endregion

            if (type == "gui") // Startup in GUI Mode
            {
                // Set this flag to false to indicate that we are in GUI mode and not in automation mode
                global.isConsole = false;

                // Start the GUI
                app.StartUI(args);

            }
            else
            {
                // Set this flag to true to indicate that we are in Console mode and not in GUI mode
                global.isConsole = true;

                // The script path is the argument after -automationfile. If it is absent, an empty
                // string is passed and initialization decides the result.
                string iniName = (args.Length > 1) ? args[1] : "";

                Console.WriteLine("WinQI Automation Mode");
                bool succeeded = app.RunAutomationScript(iniName) == ReturnCode.Success;
                if (succeeded)
                {
                    global.Logger.Log("-----Automation Process completed successfully.-----\n\n");
                    Console.WriteLine("Automation Process completed successfully.");
                }
                else
                {
                    global.Logger.Log("-----Automation Process Failed.-----\n\n");
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Automation Process Failed.");
                    Console.ForegroundColor = ConsoleColor.White;
                }
                try { Win32.FreeConsole(); } catch (Exception) { }
                // Exit code is 0 on success and 1 when automation fails, so callers can tell the
                // result without reading the console text or the log.
                Environment.Exit(succeeded ? 0 : 1);
            }
            #endregion //end of type determination
        }

        #endregion //end of main

        #region GUI

        /// <summary>
        /// This runs GUI
        /// </summary>
        /// <param name="args"></param>
        private void StartUI(string[] args)
        {
            // CEF must be initialized once per process, before any browser control is created,
            // which is why it comes before the WebViewport is built.
            Cef.Initialize(new CefSettings());
            // If the Welcome page is not specificly called, then start the application with the normal results layout
            global.startPage = (args == null || args.Length == 0) ? "welcome" : "";

            WebViewport winformView = new WebViewport((args == null || args.Length == 0) ? null : args);
            Application.Run(winformView);
        }
        #endregion //end of GUI
        #region Web Server

        private void StartApi()
        {
            BackgroundWorker BackgroundWorker1 = new BackgroundWorker();
            BackgroundWorker1.DoWork += StartWebServer.RunWebServer;
            // The 1000 is passed to RunWebServer as DoWorkEventArgs.Argument.
            BackgroundWorker1.RunWorkerAsync(1000);
        }

        #endregion //end of web server

        #region Automation

        /// <summary>
        /// Runs the automation script
        /// </summary>
        private ReturnCode RunAutomationScript(string location)
        {
            RunAutomation automation = RunAutomation.GetInstance(location);
            // Initialize the settings from settings file
            if (!automation.isInitialize())
            {
                Console.Error.WriteLine("Failed to initialize WinQI");
                return ReturnCode.UnspecifiedError;
            }
            global.Logger.Log(string.Format("\n-----Automation Run at {0}-----\n", DateTime.Now));
            // Run the automation
            return automation.startAutomation();
        }

        #endregion //end of automation


        #region Private Variables
        static Mutex mutex;

        /// <summary>
        /// Brings the window of another running instance to the front
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="fAltTab"></param>
        [DllImport("User32.dll", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);
        #endregion //end of private variables
    }
}
