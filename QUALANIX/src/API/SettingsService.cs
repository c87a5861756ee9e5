/*
 * Serves settings, update, logging and command-line requests from the client, and every endpoint
 * is excluded from recording. Most endpoints build a new Settings object per call and read one
 * optional key from the posted body. They use an empty string when the body or key is missing.
 * Download, unzip and download status requests go through the shared DownloadNewVersion instance,
 * so state carries from one of these requests to the next. A few endpoints read or change
 * global.options or global.MainWindow directly.
 */
using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;

namespace QUALANIX.API
{
    [QualanixService]
    public class SettingsService
    {
        [QualanixAPI(SkipRecording = true)]
        public string GetSelectedInputFile()
        {
            Settings settings = new Settings();
            return settings.SelectedInputFile;
        }
        [QualanixAPI(SkipRecording = true)]
        public string GetLatestSavedFile()
        {
            Settings settings = new Settings();
            return settings.LastestExportPath;
        }
        [QualanixAPI(SkipRecording = true)]
        public void OpenReadMe()
        {
            Settings settings = new Settings();
            settings.OpenReadMe();
        }

        [QualanixAPI(SkipRecording = true)]
        public void SaveLatestSavedFile(JObject postParams)
        {
            string _path = "";
            if (postParams != null)
            {   
                // Keys are matched ignoring case. A key that is present with a JSON null value
                // yields a null path rather than an empty one.
                _path= postParams.GetValue("_path", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("_path", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            Settings settings = new Settings();
            settings.SaveLatestExportPath(_path);
        }

        [QualanixAPI(SkipRecording = true)]
        public void SaveLandingApp(JObject postParams)
        {
            string _app = "";
            if (postParams != null)
            {
                _app = postParams.GetValue("_app", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("_app", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            Settings settings = new Settings();
            settings.SaveLandingApp(_app);
        }

        [QualanixAPI(SkipRecording = true)]
        public void SaveSkipVersion(JObject postParams)
        {
            string _version = "";
            bool _isSkip = false;
            if (postParams != null)
            {
                // The fallback version string applies only when a body is sent without _version.
                // With no body at all, _version stays empty and _isSkip stays false.
                _version = postParams.GetValue("_version", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("_version", StringComparison.OrdinalIgnoreCase).Value<string>() : "2018.0.1";
                _isSkip = postParams.GetValue("_isSkip", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("_isSkip", StringComparison.OrdinalIgnoreCase).Value<bool>() : false;
            }
            Settings settings = new Settings();
            settings.SaveSkipVersion(_isSkip, _version);
        }

        [QualanixAPI(SkipRecording = true)]
        public void SaveUserCustomSetting(JObject postParams)
        {
            string showSasUi = null;

            if (postParams != null)
            {
                // Unlike the other setters, a missing sasui key leaves null rather than an empty
                // string, so SaveShowSASUIOption receives null for an absent value.
                showSasUi = postParams.GetValue("sasui", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("sasui", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            }
            Settings settings = new Settings();
            settings.SaveShowSASUIOption(showSasUi);
        }



        [QualanixAPI(SkipRecording = true)]
        public object CheckUpdates()
        {
            Settings settings = new Settings();
            return settings.checkUpdates();
        }

        [QualanixAPI(SkipRecording = true)]
        public object ShowUpgrade()
        {
            Settings settings = new Settings();
            return settings.ShowUpgrade();
        }

        [QualanixAPI(SkipRecording = true)]
        public object DownloadNewApp(JObject postParams)
        {
            string _path = "";
            if (postParams != null)
            {
                _path = postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            // UnzipFile and GetDownloadStatus use this same GetInstance result.
            return DownloadNewVersion.GetInstance().DownloadNewApp(_path);
        }

        [QualanixAPI(SkipRecording = true)]
        public object UnzipFile()
        {
            return DownloadNewVersion.GetInstance().StartUnzip();
        }

        [QualanixAPI(SkipRecording = true)]
        public object SetAdvancedLogStatus(JObject postParams)
        {
            bool islogging = false;
            if (postParams != null)
            {
                islogging = postParams.GetValue("isLogging", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("isLogging", StringComparison.OrdinalIgnoreCase).Value<bool>() : false;
            }
            
            // The returned isSave echoes the requested state rather than a result from
            // RecordAndPlay. For example, isLogging true gives isSave true once StartAdvancedLog
            // returns.
            RecordAndPlay rap = new RecordAndPlay();
            if (islogging){ 
                rap.StartAdvancedLog();
            }
            else {
                rap.StopAdvancedLog();
            }
            return new { isSave = islogging };
        }

        [QualanixAPI(SkipRecording = true)]
        public object SaveAdvancedLog(JObject postParams)
        {
            string path = "";
            if (postParams != null)
            {
                path = postParams.GetValue("path", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("path", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            
            Settings settings = new Settings();
            return settings.SaveAdvancedSessionLog(path);
        }

        [QualanixAPI(SkipRecording = true)]
        public void SendAdvancedSessionLog(JObject postParams)
        {
            // Reads the same path key as SaveAdvancedLog.
            string FilePath = "";
            if (postParams != null)
            {
                FilePath = postParams.GetValue("path", StringComparison.OrdinalIgnoreCase) != null ? postParams.GetValue("path", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
            }
            Settings settings = new Settings();
            settings.SendAdvancedSessionLog(FilePath);
        }

        [QualanixAPI(SkipRecording = true)]
        public object GetDownloadStatus()
        {
            return DownloadNewVersion.GetInstance().GetDownloadStatus();
        }

        [QualanixAPI(SkipRecording = true)]
        public object GetNotNullHeader()
        {
            Settings settings = new Settings();
            // GetLastUploadInfo is read as a property here, with no call parentheses.
            return new
            {
                lastReportInfo = settings.GetLastUploadInfo,
                loadedInputFile = settings.LoadedInputFile
            };
        }

        [QualanixAPI(SkipRecording = true)]
        public string GetWorkDirectory()
        {
            Settings settings = new Settings();
            return settings.GetWorkingDir();
        }

        // Method to determine report type
        [QualanixAPI(SkipRecording = true)]
        public object GetCurrentReportType()
        {
            Settings settings = new Settings();
            // The report type is compared with the exact, case-sensitive text No Report. When it
            // differs, GetReportType is called a second time to fill in the message.
            if (settings.GetReportType().Equals("No Report"))
            { 
                return new { isSuccess = false, message = "No report is generated." } ;
            }
            return new { isSuccess = true, message = settings.GetReportType() };
        }

        [QualanixAPI(SkipRecording = true)]
        public Boolean OpenProgramOptions(JObject postParams)
        {
            Settings settings = new Settings();
            if (postParams != null)
            {
                JToken value = postParams.GetValue("openFrom", StringComparison.OrdinalIgnoreCase);

                // With no body or no openFrom key, nothing is opened and false is returned.
                if (value != null)
                {
                    return settings.OpenProgramOptions(value.Value<string>());
                }
            }
            return false;
        }

        [QualanixAPI(SkipRecording = true)]
        public Boolean clearDefaultAppInSession()
        {
            // Clears the landing app only in the in-memory global options, with no Settings call,
            // and always reports true.
            global.options.LandingApp = "";
            return true;
        }
        [QualanixAPI(SkipRecording = true)]
        public Boolean OpenHospitalTable()
        {
            Settings settings = new Settings();
            return settings.OpenHospitalTable();
        }

        [QualanixAPI(SkipRecording = true)]
        public void checkToRunCommandLine()
        {
            Settings settings = new Settings();
            int status = settings.checkToRunCommandLine();

            // Status 0 changes nothing. Status 1 exits the application, and any other value shows
            // the session log through script run in the window. For every nonzero status,
            // global.MainWindow.args is cleared afterward, including after the exit call if that
            // call returns.
            if (status != 0)
            {
                if (status == 1)
                {
                    ExitApplication();
                }
                else
                {
                    settings.callJavascriptInWindow("vm.viewSessionLog();");
                }

                global.MainWindow.args = null;
            }
        }

        [QualanixAPI(SkipRecording = true)]
        public void ExitApplication()
        {
            Settings settings = new Settings();
            settings.ExitApplication();
        }
    }
}
