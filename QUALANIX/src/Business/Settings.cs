/*
 * Gathers settings access and shell actions in one class: its properties and save methods read and
 * write fields of global.options, and its other methods check for upgrades, query the report list
 * database, open WinForms dialogs, run command-line processing and save or mail session logs. The
 * methods that show a dialog or send mail start their own STA thread and return at once, so their
 * callers never see the dialog's outcome. Results meant for the page are anonymous objects holding
 * a boolean result and a message. When the options dialog closes, it can refresh the page by
 * running script against the Angular scope of the page's main element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Data.SqlClient;
using System.Windows.Forms;

using System.Reflection;
using System.Diagnostics;
using QUALANIX.WinQI.Common;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QUALANIX.Business
{
    public class Settings
    {

        public string SelectedInputFile
        {
            get {
                return global.options.SelectedInputFilename;
            }
        }

        public string LastestExportPath
        {
            get
            {
                return global.options.ExportDirPath;
            }
        }
        public void OpenReadMe()
        {
            // Resolves the release notes file from the ui\resources folder beside the entry
            // assembly, so it does not depend on the current working directory.
            String winqiPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)+ "\\ui\\resources\\WinQI_ICD10_v2018.0.1_Release_Notes.txt";
            System.Diagnostics.Process.Start(winqiPath);
        }

        public void SaveLatestExportPath(string _path)
        {
            global.options.SaveSingleStringParm("exportdir", _path);
        }

        public void SaveLandingApp(string _app)
        {
            global.options.SaveSingleStringParm("landingapp", _app);
        }

        /// <summary>
        /// When isSkip is true, the version is persisted through the options store. Otherwise it
        /// only replaces the in-memory SkipVersion, so it is not written to the stored settings.
        /// </summary>
        public void SaveSkipVersion(bool isSkip, string _version)
        {
            if(isSkip)
            {
                global.options.SaveSingleStringParm("skipversion", _version);
            } else
            {
                global.options.SkipVersion = _version;
            }
        }

        public void SaveShowSASUIOption(string isShow)
        {
            global.options.SaveSingleStringParm("showSASUI", isShow);
        }

        public object checkUpdates()
        {
            // Overwrites SkipVersion with the hard-coded current version before checking. A manual
            // check therefore reports any release newer than the running build, even one the user
            // chose to skip earlier.
            global.options.SkipVersion = "2018.0.1";
            return ShowUpgrade();
            
        }

        public object ShowUpgrade()
        {
            bool r = false;
            object rs = new object();
            
            try
            {

                using (WebClient webClient = new WebClient())
                {
                    //get skip version from the settings not from memory
                    string skipVersion = global.options.SkipVersion;
                    // Starts equal to skipVersion. If no release is marked allow-upgrade, the
                    // comparison below sees two equal versions and reports that no update exists.
                    string newReleaseVersion = global.options.SkipVersion;
                    string upgradeUrl = "";
                    string upgradeMessage = "";

                    // Builds the key for looking up the download link: OSBitVersion, plus "/apr"
                    // when APR is enabled. For example, a value of 64 would give "64/apr".
                    string osplatform = string.Format("{0}{1}", Global.OSBitVersion, global.AprEnabled ? "/apr" : "");
                    JObject upgradeInfo = JObject.Parse(webClient.DownloadString("https://updates.example/upgrade.txt"));

                    // Only the first release whose allow-upgrade reads "true" is used. The break
                    // at the end of the if ends the outer loop, so later releases are ignored even
                    // if they are newer.
                    foreach (JToken release in upgradeInfo.GetValue("AHRQQI"))
                    {
                        if(release["allow-upgrade"].ToString().ToLower()=="true")
                        {
                            newReleaseVersion = release["version"].ToString();
                            upgradeMessage = release["message"].ToString();

                            foreach (JObject downloadLinks in ((JArray)release["download-url"]).Value<JArray>())
                            {
                                // Each entry of download-url is an object keyed by platform, and
                                // the key is matched case-insensitively. The loop keeps the first
                                // non-empty link. If no entry matches, upgradeUrl stays empty and
                                // the upgrade is still reported.
                                upgradeUrl = downloadLinks.GetValue(osplatform, StringComparison.OrdinalIgnoreCase) != null ? downloadLinks.GetValue(osplatform, StringComparison.OrdinalIgnoreCase).Value<string>() : "" ;
                                if (upgradeUrl != "")
                                {
                                    break;
                                }
                            }
                            break;
                        }
                    }

                    if (isLaterVersion(skipVersion, newReleaseVersion))
                    {
                        r = true;
                        rs = new
                        {
                            NewVersion = newReleaseVersion,
                            CurrentVersion = "2018.0.1",
                            UpgradeMessage = upgradeMessage,
                            UpgradeDownload = upgradeUrl,
                            lastSkipVersion = global.options.SavedSkipVersion
                        };

                        return new
                        {
                            result = r,
                            message = rs
                        };
                    }
                    else
                    {
                        return new
                        {
                            result = r,
                            message = "<br/>No new update found! You are using the latest version.<br/><br/>"
                        };
                    }
                }
            } catch (Exception e)
            {
                return new
                {
                    result = r,
                    message = string.Format("<br/>{0}<br/>Please check your internet connection.<br/><br/>", e.Message)
                };
            }
        }


        /// <summary>
        /// Compares dotted integer versions part by part, walking over the parts of version2, and
        /// stops at the first part that differs. For example, 2018.0.1 against 2018.1.0 is equal at
        /// index 0, and at index 1 we have 1 &gt; 0, so it returns true. Against 2017.9.9 the first
        /// part is lower, so it returns false. If every part matches, it returns false.
        /// </summary>
        private bool isLaterVersion(string version1, string version2)
        {
            bool r = false;
            List<int> compareVersion1 = version1.Split('.').Select(int.Parse).ToList();
            List<int> compareVersion2 = version2.Split('.').Select(int.Parse).ToList();


            for (int i = 0; i < compareVersion2.Count; i++)
            {
                if (compareVersion2[i] > compareVersion1[i])
                {
                    r = true;
                    break;
                } else if (compareVersion2[i] < compareVersion1[i])
                {
                    break;
                }
            }

            return r;

        }

        public string LoadedInputFile
        {
            get
            {
                return global.options.LoadedInputFilename;
            }
        }

        /// <summary>
        /// Returns an empty string when no upload time is stored. Otherwise the text is whole
        /// elapsed days plus the stored timestamp and the row count. For example, 1.7 days gives "1
        /// day ago on …" and 3.2 gives "3 days ago on …".
        /// </summary>
        public string GetLastUploadInfo
        {
            get
            {
                string lastupload = global.options.LastUploadDateTime;
                string totalRows = global.options.LoadedRows.ToString();
                string fixString = "";

                if (lastupload != null)
                {
                    // The stored upload time is a string, so Convert.ToDateTime parses it with the
                    // current culture before the subtraction.
                    double elapsed = (DateTime.Now- Convert.ToDateTime(lastupload)).TotalDays;

                    if (elapsed < 1)
                    {
                        fixString = "less than one day ago on ";
                    }
                    else if (elapsed >= 1 && elapsed < 2)
                    {
                        fixString = ((int) elapsed).ToString()+ " day ago on ";
                    }
                    else
                    {
                        fixString = ((int) elapsed).ToString() + " days ago on ";
                    }

                    fixString = fixString +  lastupload+ " - " + totalRows + " rows";
                }

                return fixString;
            }
        }
        public int GetPortNumber()
        {
            return global.options.PortNumber;
        }

        public string GetWorkingDir()
        {
            return global.WorkingDirectory;
        }

        /// <summary>
        /// Returns the target column of the report_list row with the lowest id. If there are no
        /// rows or the value is NULL, it returns "No Report". The connection string is taken from
        /// global.dbSecureConnString through ExtractStringFromSS.
        /// </summary>
        public string GetReportType()
        {
            SqlConnection conn = new SqlConnection(global.ExtractStringFromSS(global.dbSecureConnString));

            string sql = @"SELECT Top 1 target FROM report_list order by id";

            conn.Open();
            SqlCommand command = new SqlCommand(sql, conn);
            SqlDataReader reader = command.ExecuteReader();
            string r = "No Report";

            while (reader.Read())
            {
                if (!reader.IsDBNull(0))
                {
                    r = reader.GetString(0);
                }
            }

            reader.Close();
            conn.Close();

            

            return r;

            
        }

        /// <summary>
        /// WinForms dialogs need a single-threaded apartment, so the dialog runs on its own STA
        /// thread. The method returns true as soon as the thread starts, not when the dialog
        /// closes.
        /// </summary>
        public bool OpenProgramOptions(string from)
        {

            Thread backgroundThread = new Thread(() => { doOpenProgramOptions(from);});
            
            backgroundThread.SetApartmentState(ApartmentState.STA);
            backgroundThread.Start();
            
            return true;
             
        }

        private void doOpenProgramOptions(string from)
        {
            WProgramOptions options = new WProgramOptions(from);
            
            // Only a "menu" caller, matched case-insensitively, passes "menu" on to the dashboard
            // refresh. Every other caller passes an empty string.
            if (from.Equals("menu", StringComparison.OrdinalIgnoreCase))
            {
                options.FormClosed += (sender, e) => OptionFormClosedIsRefresh(sender, e, "menu");
            }
            else
            {
                options.FormClosed += (sender, e) => OptionFormClosedIsRefresh(sender, e, "");
            }
            
            // Passing the current web view as owner makes the dialog modal to that window, and the
            // call blocks only this background thread.
            options.ShowDialog(global._currentWebView);
        }

        private void OptionFormClosed(object sender, FormClosedEventArgs e)
        {
            if(Landing.GetInstance().isShuttingDown())
            {
                ((WProgramOptions) sender).Dispose();
                ExitApplication();
                return;
            }

            string lastPath = string.Format("http://localhost:{0}/ui/index.html", global.options.PortNumber);

            global._currentWebView.webBrowser().Load(lastPath);
        }

        /// <summary>
        /// Runs the page refresh only when Landing reports that one is needed. The callfrom value
        /// is placed inside single quotes in the generated script.
        /// </summary>
        private void OptionFormClosedIsRefresh(object sender, FormClosedEventArgs e, string callfrom)
        {
            if (Landing.GetInstance().isRefresh())
            {
                string myjs = $"vm.refreshdashboard('{callfrom}');";
                callJavascriptInWindow(myjs);
            }
        }

        /// <summary>
        /// Uses the same STA-thread pattern as OpenProgramOptions, and likewise returns true before
        /// the hospital table dialog closes.
        /// </summary>
        public bool OpenHospitalTable()
        {
            Thread backgroundThread = new Thread(doOpenHospitalTable);
            backgroundThread.SetApartmentState(ApartmentState.STA);
            backgroundThread.Start();

            return true;
        }

        private void doOpenHospitalTable()
        {
            WEditHospitalTable hosipitalTable = new WEditHospitalTable();
            hosipitalTable.ShowDialog(global._currentWebView);
        }


        public void ExitApplication()
        {
            // The close runs on a background thread, so that thread does not keep the process
            // alive by itself.
            new Thread(new ThreadStart(CloseApp)) { IsBackground = true }.Start();
        }

        private void CloseApp()
        {
            global._currentWebView.Close();
        }

        /// <summary>
        /// Returns 0 when there are no command-line arguments. It returns -1 when RunCommandLine
        /// returns true, which also logs that the window stays open because of errors, and 1
        /// otherwise.
        /// </summary>
        public int checkToRunCommandLine()
        {
            int r = 0;

            if(global.MainWindow.args != null)
            {
                CommandLineProcessor clp = new CommandLineProcessor(global.MainWindow.args);

                if (clp.RunCommandLine())
                {
                    r = -1;
                    global.Logger.ShowError("Leaving window open due to errors");
                } else
                {
                    r = 1;
                }

            }
            return r;
        }

        /// <summary>
        /// Prefixes fun with the Angular scope of the first main element. For example,
        /// "vm.refreshdashboard('menu');" becomes controllerScope.vm.refreshdashboard('menu');. The
        /// script runs asynchronously and its result is not awaited.
        /// </summary>
        public void callJavascriptInWindow(string fun)
        {
            string js = "var controllerElement = document.querySelector('main');";
            js += "var controllerScope = angular.element(controllerElement).scope();";
            js += "controllerScope.";
            js += fun;
            
            global._currentWebView.webBrowser().ExecuteScriptAsync(js);
        }

        public object SaveAdvancedSessionLog(string path)
        {
            // An empty path is rejected here. Any other path goes straight to
            // saveSessionLogToFile, whose errors come back in the same result/message shape.
            if(path == "")
            {
                return new
                {
                    result = false,
                    message = "You did not select a path."
                };
            }
           
            string filepath =  path;

            return saveSessionLogToFile(filepath);
        }

        public void SendAdvancedSessionLog(string path)
        {
            // Runs on an STA thread because the mail call below opens an interactive window, and
            // the method returns before that window closes.
            Thread backgroundThread = new Thread(() => { doSendSessionLog(path); });

            backgroundThread.SetApartmentState(ApartmentState.STA);
            backgroundThread.Start();
        }

        private void doSendSessionLog(string filepath)
        {
            SendFileTo.MAPI oMapi = new SendFileTo.MAPI();

            // Each attachment is added only if its file exists, so the mail can go out with one
            // attachment or none.
            if (File.Exists(filepath))
            {
                oMapi.AddAttachment(filepath);
            }

            if (File.Exists(global.LogFilename))
            {
                oMapi.AddAttachment(global.LogFilename);
            }

            oMapi.AddRecipientTo("support@helpdesk.example");
            // Opens a mail window with a preset subject and body for the user to edit and send,
            // instead of sending directly.
            oMapi.SendMailPopup("QI Session log attached", "[Please type your message here]");
        }
        /// <summary>
        /// Expects the advanced log file to hold JSON objects joined by commas. It wraps them in an
        /// array together with a timestamp and the release version, then writes the result as
        /// indented JSON to filepath.
        /// </summary>
        private object saveSessionLogToFile(string filepath)
        {
            string json;

            try
            {
                json = File.ReadAllText(global.advLogFilePath);

                if(json.Length == 0)
                {
                    return new
                    {
                        result = false,
                        message = "No API Service was logged. No advanced session log is saved."
                    }; 
                }

                // An empty char array makes TrimEnd remove trailing whitespace, so the next line
                // sees the real last character.
                json = json.TrimEnd(new char[] { });

                // Drops a trailing comma so the fragment forms a valid array. For example,
                // "{a},{b}," becomes "{a},{b}" and is wrapped as [{a},{b}].
                string jsonText = json[json.Length - 1]==','?json.TrimEnd(new char[] { json[json.Length - 1] }): json;

                JObject jsondata = JObject.Parse($@"{{
                                                                ""created at"": ""{ DateTime.Now.ToString("yyyy/MM/dd HH:mm")}"",
                                                                ""version"": ""{ global.ReleaseVersion}"",
                                                                ""apiServices"": [{jsonText}]
                                                           }}");
                
                File.WriteAllText(filepath, JsonConvert.SerializeObject(jsondata, Formatting.Indented));

                return new
                {
                    result = true
                };
            }
            catch(Exception e)
            {
                return new
                {
                    result = false,
                    message = e.Message
                };
            }
        }
    }
}
