/*
 * Drives the application's startup checks as a resumable sequence of steps and answers the UI with
 * anonymous objects holding result and resultData. stepcount records the next step (1 registry and
 * config, 2 database connection, 3 database version and options, 4 done); each step raises it only
 * after it succeeds and then calls the next, so a failure returns its message and ReLoadPage later
 * resumes at the step that failed. GetInstance hands out one instance and binds the main window
 * that does the registry and database work. The class also copies files saved by a previous
 * install, merges export lists, and decides at shutdown whether the database is still usable.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Principal;
using System.IO;
using System.Linq;

using ZENVITRA.DataApplicationBlock;
using QUALANIX.Models;
using Microsoft.Win32;
using QUALANIX.WinQI.Common;

namespace QUALANIX.Business
{
    public class Landing
    {

        private static Landing landing;
        private static MainWindow mainFrom;
        private static LogMsgHandler logHandler;
        /// <summary>
        /// Starts at 0, which makes ReLoadPage call loadApp; isRefresh puts it back to 1.
        /// </summary>
        private int stepcount;
        /// <summary>
        /// Keeps the startup logging and first registry step to the first loadApp call.
        /// </summary>
        private static bool ProgramStarted;
        /// <summary>
        /// Last connection string written to the log by LogDatabase; it keeps an unchanged database
        /// from being logged again and is retested at shutdown.
        /// </summary>
        private string olddsn;
        /// <summary>
        /// Creates the instance on the first call only, reusing global.MainWindow when set and
        /// otherwise creating one and copying the web view's args onto it. Later calls return the
        /// same object without looking at global.MainWindow again.
        /// </summary>
        public static Landing GetInstance()
        {
            if (landing == null)
            {
                landing = new Landing();
                if (global.MainWindow == null)
                {
                    mainFrom = new MainWindow(true);
                    global.MainWindow = mainFrom;                    
                    if (global._currentWebView != null)
                    {
                        if (global._currentWebView.args != null)
                        {
                            global.MainWindow.args = global._currentWebView.args;
                        }
                    }
                } else
                {
                    mainFrom = global.MainWindow;
                }
                logHandler = new LogMsgHandler();
                ProgramStarted = false;
            }
            return landing;
        }

        /// <summary>
        /// The first call logs version, environment and permission and starts the chain at step 1;
        /// every later call goes to checkFirstRun, which reports the options once step 4 has been
        /// reached and otherwise resumes through ReLoadPage.
        /// </summary>
        public object loadApp()
        {
            if (!ProgramStarted)
            {
                ProgramStarted = true;
                bool appAdminAvail = (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator));
                string strPrivate = "";
                global.logMsg.Clear();
                global.dbSecurePassword = new System.Security.SecureString();
                global.Logger.Log("\nQuality Indicators Version " + global.ReleaseVersionLabel + "\n(" + global.ReleaseDate + ")");
                if (appAdminAvail)
                {
                    strPrivate = "Running as Administrator";
                }
                else
                {
                    strPrivate = "Not Running as Administrator";
                }

                if (global._currentWebView != null)
                {
                    // The resolution logged is that of the screen holding the web view; with no
                    // web view, no environment details are logged.
                    System.Drawing.Rectangle otherScreen = System.Windows.Forms.Screen.FromControl(global._currentWebView).Bounds;
                    global.Logger.Log(String.Format("\n\nStarting program at {0}\nOSVersion : {1}\nWindows User : {2}\\{3}\nPermission: {4}\nScreen Resolution: {5} x {6}",
                        DateTime.Now.ToString(), Environment.OSVersion.ToString(), Environment.UserDomainName.ToString(), Environment.UserName.ToString(), strPrivate.ToString(), otherScreen.Width, otherScreen.Height));
                }                

                stepcount = 1;
                return checkRegistrationInfo();
            } else
            {
                return checkFirstRun();
            }
        }
        private string UserPrevilage = "";

        private dynamic checkRegistrationInfo()
        {
            List<string> returnResult = new List<string>();
            // Log entries added by GetLocationsFromRegistry after this count are checked for
            // errors, and the newest entry's text becomes the failure message.
            int countBefore = logHandler.logMsgCount();
            mainFrom.GetLocationsFromRegistry();
            if (logHandler.isErrorLog(countBefore))
            {
                return new { result = false, resultData = global.logMsg[global.logMsg.Count - 1].logTxt };
            }
            // isInitalRun returns false on every call, so this branch does not return "InitalDB"
            // and the chain moves on to step 2.
            if (isInitalRun())
            {
                return new { result = false, resultData = "InitalDB" };
            }
            stepcount = 2;
            return checkDtabaseConn();
        }

        private dynamic checkDtabaseConn()
        {
            List<string> returnResult = new List<string>();
            int countBefore = logHandler.logMsgCount();
            // TestDatabase returns null on success and an error text otherwise; on failure
            // stepcount stays 2, so a reload retests the connection.
            string errorMsg = mainFrom.TestDatabase(global.ExtractStringFromSS(global.dbSecureConnString));
            string connDetail = global.ExtractStringFromSS(global.dbSecureConnString);
            if (errorMsg != null)
            {
                string errormsgReturn = errorMsg + " Change your database.";
                return new { result = false, resultData = errormsgReturn };
            }

            // Logs the database only when the connection string differs, ignoring case, from the
            // one logged before; a reload with the same string skips LogDatabase.
            if (olddsn == null || olddsn == "" || !olddsn.Equals(connDetail, StringComparison.OrdinalIgnoreCase))
            {
                WProgramOptions.LogDatabase();
                olddsn = connDetail;
            }
            stepcount = 3;
            return GetOptionsFromDB();
        }

        private dynamic GetOptionsFromDB()
        {
            // validate db version
            string errorMsg = "";
            // An empty string from CheckDBVersion means the version is accepted; any other text is
            // returned as the failure and stepcount stays 3.
            errorMsg = global.options.CheckDBVersion(global.ExtractStringFromSS(global.dbSecureConnString));
            if (errorMsg != "")
            {
                return new { result = false, resultData = errorMsg };
            }
            List<string> returnResult = new List<string>();
            int countBefore = logHandler.logMsgCount();
            global.options.GetOptionsFromDatabase();
            if (logHandler.isErrorLog(countBefore, true))
            {
                string rMsg = "";
                // Walks the new log entries from newest to oldest and returns the newest Error or
                // MessageBox text; if none matches, resultData is an empty string.
                for (int i = global.logMsg.Count - 1; i >= countBefore; i--)
                {
                    if (global.logMsg[i].logType == "Error" || global.logMsg[i].logType == "MessageBox")
                    {
                        rMsg = global.logMsg[i].logTxt;
                        break;
                    }
                }

                return new { result = false, resultData = rMsg };
            }
            // Only after the options load without error is the current file shown and step 4
            // reached.
            mainFrom.ShowCurrentFile();
            stepcount = 4;
            return checkFirstRun();
        }

        /// <summary>
        /// Re-enters the sequence at the step stored in stepcount, so a page reload repeats the
        /// failed step and those after it; values past 4 count as finished.
        /// </summary>
        public object ReLoadPage()
        {
            switch (stepcount)
            {
                case (0):
                    return loadApp();
                case (1):
                    return checkRegistrationInfo();
                case (2):
                    return checkDtabaseConn();
                case (3):
                    return GetOptionsFromDB();
                case (4):
                    return checkFirstRun();
                default:
                    return checkFirstRun();
            }
        }

        /// <summary>
        /// Returns the FirstRun, LandingApp and showSASUI options only once step 4 is set;
        /// otherwise it hands over to ReLoadPage, which runs the pending steps and ends back here.
        /// </summary>
        public object checkFirstRun()
        {
            if (stepcount == 4)
            {
                return new { result = true, resultData = new { global.options.FirstRun, global.options.LandingApp, global.options.showSASUI } };
            }
            else
            {
                return ReLoadPage();
            }
        }

        public object warnOnDebugSetting()
        {
            List<string> returnResult = new List<string>();
            int countBefore = logHandler.logMsgCount();
            debug.WarnOnDebugSettings();
            // Only entries logged by WarnOnDebugSettings after countBefore are returned; result is
            // true whether or not any were logged.
            if (logHandler.isLogUpdate(countBefore))
            {
                foreach (LogMsg lmTemp in global.logMsg.Skip(countBefore))
                {
                    returnResult.Add(lmTemp.logTxt);
                }
                return new { result = true, resultData = returnResult };
            }
            return new { result = true };
        }

        /// <summary>
        /// Returns true when the application should exit: when a connection was logged before and
        /// its retest fails, or when the options cannot be reloaded. With no logged connection the
        /// retest is skipped and the options reload alone decides.
        /// </summary>
        public bool isShuttingDown()
        {
            bool needToExit = false;
            if (olddsn != null && olddsn != "")
            {
                // If the connection string is unchanged since it was logged, olddsn is retested;
                // otherwise the current string is.
                if (olddsn.Equals(global.ExtractStringFromSS(global.dbSecureConnString),StringComparison.OrdinalIgnoreCase))
                {
                    if (mainFrom.TestDatabase(olddsn) != null)
                    {
                        needToExit = true;
                    }

                }
                else
                {
                    if (mainFrom.TestDatabase(global.ExtractStringFromSS(global.dbSecureConnString)) != null)
                    {
                        needToExit = true;
                    }
                }
            }
            if (!needToExit)
            {

                // GetOptionsFromDB returns an anonymous object, so its result flag is read through
                // reflection; on success that call also sets stepcount to 4.
                dynamic returnResult = GetOptionsFromDB();
                bool optionsLoaded = (bool)returnResult.GetType().GetProperty("result").GetValue(returnResult, null);
                if (!optionsLoaded)
                {
                    needToExit = true;
                }
            }

            return needToExit;
        }

        /// <summary>
        /// Always returns true; it marks the options as unread and sets stepcount to 1, so the next
        /// ReLoadPage starts again from the registry step.
        /// </summary>
        public bool isRefresh()
        {
            bool RefreshToPage = true;

            if (1 != 0)
            {
                global.options.optionsHaveBeenRead = false;
                stepcount = 1;
            }
            return RefreshToPage;
        }

        /// <summary>
        /// product.config is loaded before user.config. A PREVER_CHECK of "0" triggers the copy of
        /// folders from the earlier install, and CopyOldSavedFolders sets the key to "1" so later
        /// starts skip it.
        /// </summary>
        private bool isInitalRun()
        {
            // 1. Get Data from product.config
            ConfigFile.Initialize(Global.DEFAULTCONFIGKEY_FILE);
            // Get Data from user.config
            ConfigFile.Initialize(Global.CONFIGKEY_FILE);

            bool doCopy = (ConfigFile.GetKeyValue("PREVER_CHECK") == "0") ? true : false;
            CopyOldSavedFolders(doCopy);
            // 2. Data setting in global;
            global.isInital = false;
            return global.isInital;
        }

        /// <summary>
        /// Copy old saved folders when user upgrade to new version
        /// </summary>
        /// <param name="doCopy">Do copy or not</param>
        private void CopyOldSavedFolders(bool doCopy)
        {
            if (!doCopy)
            {
                return;
            }

            try
            {
                string strProgramPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Files move from %AppData%\WinQI\appfiles to %AppData%\QUALANIX\WinQI\appfiles;
                // only the previous folder has to exist.
                string appfilesPre = Path.Combine(strProgramPath, "WinQI\\appfiles");
                string appfilesCur = Path.Combine(strProgramPath, "QUALANIX\\WinQI\\appfiles");
                if(Directory.Exists(appfilesPre))
                {
                    try
                    {
                        global.Logger.Log("\n");
                        global.Logger.Log("---Start to copy over files from previous versions---");
                        // in case no file and recent changes need to be updated (If possible), need to copy folder structure first,
                        foreach (string dirPath in Directory.GetDirectories(appfilesPre, "*", SearchOption.AllDirectories))
                        {
                            // The folder tree is built first so that File.Copy below finds every
                            // target folder.
                            string strDirPath = dirPath.Replace(appfilesPre, appfilesCur);
                            if (!Directory.Exists(strDirPath))
                            {
                                Directory.CreateDirectory(strDirPath);
                            }
                        }

                        int countFile = 0;
                        foreach (string filePath in Directory.GetFiles(appfilesPre, "*.*", SearchOption.AllDirectories))
                        {
                            // Keeps the relative path under the new root, e.g.
                            // ...\WinQI\appfiles\reportView\a.txt becomes
                            // ...\QUALANIX\WinQI\appfiles\reportView\a.txt.
                            string strFilePath = filePath.Replace(appfilesPre, appfilesCur);
                            // Existing files are not overwritten: myexport.ahrqexport is merged,
                            // and any other existing file is only listed as a warning, with the
                            // header shown once before the first one.
                            if (File.Exists(strFilePath))
                            {
                                if (strFilePath.Equals(Path.Combine(appfilesCur, "reportView\\myexport.ahrqexport"), StringComparison.OrdinalIgnoreCase))
                                {
                                    UpdateMyExportFromPreVersion(filePath, strFilePath);
                                }
                                else
                                {
                                    if (countFile == 0)
                                    {
                                        global.Logger.ShowWarning("The following files have already existed. They will not be copied over.");
                                    }
                                    global.Logger.ShowWarning(strFilePath);
                                    countFile++;
                                }
                            }
                            else
                            {
                                File.Copy(filePath, strFilePath);
                            }
                        }
                        // The success line is logged only when no file was skipped.
                        if (countFile == 0)
                        {
                            global.Logger.Log("All files are copied over successfully.");
                        }
                    }
                    catch(Exception ex)
                    {
                        global.Logger.ShowError("Errors occurred when tyring to copy over files from the previous version:");
                        global.Logger.ShowError(string.Format("Error details: {0}", ex.Message));
                    }

                    global.Logger.Log("---End of copying over files from previous versions---");
                }
                // The flag is set even when the previous folder is absent or the inner copy
                // failed, so the copy is attempted once; an exception raised outside the inner try
                // skips this line, and the copy is tried again on the next start.
                ConfigFile.UpdateValue("PREVER_CHECK", "1");
            }
            catch(Exception ex)
            {
                global.Logger.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Merge the saved export entries of the previous version into the current file
        /// </summary>
        /// <param name="previousExportFile">Export file saved by the previous version</param>
        /// <param name="currentExportFile">Export file of the current version</param>
        private void UpdateMyExportFromPreVersion(string previousExportFile,string currentExportFile)
        {
            List<dynamic> previousEntries = new List<dynamic>();
            List<dynamic> currentEntries = new List<dynamic>();
            List<dynamic> listObjsFinal = new List<dynamic>();

            MyExport myExport = new MyExport();
            previousEntries = myExport.GetAllObjsByFilePath(previousExportFile);
            currentEntries = myExport.GetAllObjsByFilePath(currentExportFile);            

            // If the current file has no entries, the previous list is used whole; otherwise a
            // previous entry is appended only when no current entry has the same filePath,
            // ignoring case.
            if (currentEntries.Count == 0)
            {
                listObjsFinal = previousEntries;                
            }
            else
            {
                // listObjsFinal is the same list as currentEntries, so each appended entry also
                // counts in later checks; e.g. current {a.sas} and previous {A.SAS, b.sas, B.SAS}
                // give {a.sas, b.sas}.
                listObjsFinal = currentEntries;
                foreach (var listObj in previousEntries)
                {
                    Type objType = listObj.GetType();
                    string filePath = (string)objType.GetProperty("filePath").GetValue(listObj, null);

                    if (currentEntries.Exists(x => ((string)x.GetType().GetProperty("filePath").GetValue(x, null)).Equals(filePath, StringComparison.OrdinalIgnoreCase)) == false)
                    {
                        listObjsFinal.Add(listObj);
                    }
                }
            }

            // The merged list is written over the current export file, wrapped in an object with a
            // list property.
            RecordAPICalls.SaveToFile(new { list = listObjsFinal },currentExportFile);
        }
    }
}
