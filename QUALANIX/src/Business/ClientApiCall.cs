/*
 * Runs QualanixAPI methods either from a JSON automation script or one call at a time, resolving
 * each URL to a method by reflection. RunApisFromFile reads a file whose root holds an apiServices
 * array and hands it to ExecuteAPIs2, which walks the entries in order and stops at the first
 * failure. ExecuteApiCall resolves and invokes a single URL and returns the method's own result.
 * Script runs report to the console, global.Logger and the HTML text in
 * AutomationList.automationRunLog, which the background-progress loop temporarily overwrites with
 * a live progress bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUALANIX.Models;
using QUALANIX.WinQI.Common.Logging;
using System.IO;
using QUALANIX.WebInterface.WebServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QUALANIX.WebInterface.WebAttribute;
using System.Reflection;
using System.Threading;
namespace QUALANIX.Business
{
    public class ClientApiCall
    {
        #region Fields

        /// <summary>
        /// Both bar strings are 50 characters long, so each character stands for 2 percent. The
        /// done part is cut from the end of the # string and the remaining part from the space
        /// string, so together they stay 50 long for any percent from 0 to 100.
        /// </summary>
        const string PROGRESS_BAR_REMAINING = "                                                  ";
        const string PROGRESS_BAR_DONE = "##################################################";

        /// <summary>
        /// Eight spinner frames, indexed by a counter that wraps with % 8.
        /// </summary>
        const string PROGRESS_ANIMATION = @"\|/-\|/-";
        #endregion


        /// <summary>
        /// Returns InvalidParameters for an empty path and FileNotFound for a missing file before
        /// reading anything. Any exception while parsing or running the script, including one
        /// thrown inside an invoked API, lands in the catch and yields UnspecifiedError. Otherwise
        /// the result is Success only when ExecuteAPIs2 reports no failure.
        /// </summary>
        public ReturnCode RunApisFromFile(string autofileLoc)
        {
            string scriptJson;
            ReturnCode returnCode;
            if (autofileLoc == "")
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine("\nPlease specify the automation script file location.\n");
                Console.ForegroundColor = ConsoleColor.White;
                global.Logger.ShowError("Please specify the script file location.");
                AutomationList.automationRunLog += "<br/>Please specify the automation script file location.<br/>";
                return ReturnCode.InvalidParameters;
            }
            if (!File.Exists(autofileLoc))
            {
                string error = string.Format("Automation file \"{0}\" does not exist", autofileLoc);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(error);
                Console.ForegroundColor = ConsoleColor.White;
                global.Logger.ShowError(error);
                AutomationList.automationRunLog += "<br/>" + error + "<br/>";
                return ReturnCode.FileNotFound;
            }
            Console.WriteLine("Starting Automation...");
            AutomationList.automationRunLog += "Starting Automation...<br/>";
            scriptJson = File.ReadAllText(autofileLoc);

            try
            {
                // The key lookup ignores case; a root without apiServices, or with a non-array
                // value there, throws here and is reported by the catch below.
                var apiServices = JObject.Parse(scriptJson).GetValue("apiServices", StringComparison.OrdinalIgnoreCase).Value<JArray>();
                returnCode = ExecuteAPIs2(apiServices) ? ReturnCode.Success : ReturnCode.UnspecifiedError;
            }
            catch (Exception ex)
            {
                var error = ExceptionParser.Parse(ex);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(error);
                Console.ForegroundColor = ConsoleColor.White;
                global.Logger.ShowError(error);
                AutomationList.automationRunLog = AutomationList.automationRunLog + error + "<br/>";
                return ReturnCode.UnspecifiedError;
            }


            return returnCode;
        }

        /// <summary>
        /// Handles entries in order and returns false at the first unresolved service, unresolved
        /// method or reported error, so later entries never run. Entries with an empty apiurl are
        /// skipped, and the run still returns true.
        /// </summary>
        private bool ExecuteAPIs2(JArray apiServices)
        {
            foreach (JToken thisService in apiServices.Children())
            {
                string apiurl = thisService["apiurl"].ToString();
                // A missing or non-object apiparam becomes null and is still passed to the API as
                // postParams.
                JObject apiparam = thisService["apiparam"] is JObject ? (JObject)thisService["apiparam"] : null;
                if (apiurl != "" && apiurl.Length > 0)
                {
                    // URL normalisation example: report/area/getIndicators/ loses its trailing
                    // slash and gains a leading one, giving /report/area/getIndicators. The part
                    // before the last slash becomes the service name qualanix.report.area, and the
                    // last segment, getIndicators, becomes the method name.
                    if (apiurl[apiurl.Length - 1] == '/')
                    {
                        apiurl = apiurl.Substring(0, apiurl.Length - 1);
                    }
                    apiurl = !apiurl.StartsWith("/") ? "/" + apiurl : apiurl;
                    Console.WriteLine("executing :{0}", apiurl);
                    AutomationList.automationRunLog += string.Format("executing :{0}<br/>", apiurl);
                    string targetService = "qualanix" + apiurl.Substring(0, apiurl.LastIndexOf("/")).Replace("/", @".");
                    string targetAPI = apiurl.Substring(apiurl.LastIndexOf("/") + 1);
                    // The service is the first type in this assembly that carries
                    // QualanixServiceAttribute and whose full name equals the derived name,
                    // ignoring case; a single-segment URL yields just qualanix.
                    Type tAPI = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.GetCustomAttributes(false).Any(a => a is QualanixServiceAttribute) && t.FullName.ToLower().Equals(targetService, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (tAPI == null)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.Error.WriteLine(String.Format("Service not found.\nno QualanixService implementation for : {0} ", targetService));
                        Console.ForegroundColor = ConsoleColor.White;
                        global.Logger.ShowError(String.Format("Service not found.\nno QualanixService implementation for : {0} ", targetService));
                        AutomationList.automationRunLog += String.Format("Service not found.\nno QualanixService implementation for : {0} <br/>", targetService);
                        return false;
                    }
                    else
                    {
                        // A fresh instance is made for every entry with the parameterless
                        // constructor. The same instance is later handed to the progress method,
                        // so state the background work keeps on it is visible to the polling
                        // calls.
                        var obj = Activator.CreateInstance(tAPI);
                        MethodInfo mApi = tAPI.GetMethods().Where(m => m.GetCustomAttributes(false).Any(a => a is QualanixAPIAttribute) && m.Name.ToLower().Equals(targetAPI, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (mApi == null)
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.Error.WriteLine(String.Format("API not found.\nno QualanixAPI implementation for : {0} ", targetAPI));
                            Console.ForegroundColor = ConsoleColor.White;
                            global.Logger.ShowError(String.Format("API not found.\nno QualanixAPI implementation for : {0} ", targetAPI));
                            AutomationList.automationRunLog += String.Format("API not found.\nno QualanixAPI implementation for : {0} <br/>", targetAPI);
                            return false;
                        }
                        else
                        {
                            // hasError holds the name of a boolean property on the API's return
                            // value that signals failure.
                            String hasError = ((QualanixAPIAttribute)Attribute.GetCustomAttribute(mApi, typeof(QualanixAPIAttribute))).hasError;

                            Dictionary<string, Object> parameters = new Dictionary<string, object>();
                            parameters.Add("postParams", apiparam);
                            var result = mApi.InvokeWithNamedParameters(obj, parameters);
                            Type resultType = result == null ? typeof(object) : result.GetType();   // a void API answers null
                            // A result without that property counts as success; a null result is
                            // mapped to object, which has no such property.
                            if (resultType.GetProperty(hasError) != null ? (bool)resultType.GetProperty(hasError).GetValue(result, null) : false)
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.Error.WriteLine(String.Format("Unexpected Error of API call ({0}). Please view session log for more details.\n", apiurl));
                                Console.ForegroundColor = ConsoleColor.White;
                                global.Logger.ShowError(String.Format("Unexpected Error of API call ({0}). Please view session log for more details.\n", apiurl));
                                AutomationList.automationRunLog += String.Format(String.Format("Unexpected Error of API call ({0}). Please view session log for more details.<br/>", apiurl));
                                return false;
                            }

                            Thread.Sleep(100);

                            //handle background process API
                            if (mApi.GetCustomAttributes(typeof(QualanixAIPBackgroundAttribute), false).Length != 0)
                            {
                                QualanixAIPBackgroundAttribute backgroundAtt = (QualanixAIPBackgroundAttribute)mApi.GetCustomAttributes(typeof(QualanixAIPBackgroundAttribute), false).First();

                                MethodInfo mPrgressApi = tAPI.GetMethods().Where(m => m.GetCustomAttributes(false).Any(a => a is QualanixAPIAttribute) && m.Name.ToLower().Equals(backgroundAtt.ProgressAPI, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                QualanixAPIProgressStatusAttribute PrgressAPIAtt = (QualanixAPIProgressStatusAttribute)mPrgressApi.GetCustomAttributes(typeof(QualanixAPIProgressStatusAttribute), false).First();
                                int progressValue = 0;
                                int i = 0;
                                bool hasPrgApiError = false;
                                string progressDisplay = "";
                                // Snapshot of the log before polling. Each pass rebuilds the log
                                // from this snapshot plus the newest progress markup, so the bar
                                // replaces itself instead of piling up, and the snapshot is
                                // restored once polling ends.
                                string orgAutomationRunLog = AutomationList.automationRunLog;
                                // Ends when the percent reaches 100 or more, or earlier through
                                // the break on an error; there is no time limit.
                                while (progressValue < 100)
                                {
                                    var PrgResult = mPrgressApi.InvokeWithNamedParameters(obj, parameters);

                                    Type prgResultType = PrgResult.GetType();
                                    hasPrgApiError = prgResultType.GetProperty(PrgressAPIAtt.hasError) != null ? (bool)prgResultType.GetProperty(PrgressAPIAtt.hasError).GetValue(PrgResult, null) : false;
                                    if (hasPrgApiError)
                                    {
                                        break;
                                    }
                                    progressValue = Convert.ToInt32(prgResultType.GetProperty(PrgressAPIAtt.ProgressPercent).GetValue(PrgResult, null));
                                    // Example: at 40 percent, done keeps the last 20 # characters
                                    // and remaining keeps the spaces from index 20 on (30
                                    // characters), so the bar shows 20 filled and 30 empty slots.
                                    string doneBar = PROGRESS_BAR_DONE.Substring(50 - progressValue / 2);
                                    string remainBar = PROGRESS_BAR_REMAINING.Substring(progressValue / 2);
                                    string doneBarLog = "";
                                    string remainBarLog = "";
                                    if (doneBar.Length > 0)
                                    {
                                        // The HTML copy wraps each bar character in its own span
                                        // and uses &nbsp; for empty slots, so the markup keeps the
                                        // blanks.
                                        for (int spanCounter = 0; spanCounter < doneBar.Length; spanCounter++)
                                        {
                                            doneBarLog += "<span>#</span>"; ;
                                        }
                                    }
                                    else
                                    {
                                        doneBarLog = "";
                                    }
                                    if (remainBar.Length > 0)
                                    {
                                        for (int spanCounter = 0; spanCounter < remainBar.Length; spanCounter++)
                                        {
                                            remainBarLog += "<span>&nbsp;</span>"; ;
                                        }
                                    }
                                    else
                                    {
                                        remainBarLog = "";
                                    }

                                    // The leading \r moves the cursor back to the line start, so
                                    // the console bar redraws in place.
                                    Console.Write("\r[{0}] {1} ( {2}% )", doneBar + remainBar, PROGRESS_ANIMATION.Substring(i, 1), progressValue);
                                    i = (i + 1) % 8;

                                    // The counter was already advanced above, so the HTML spinner
                                    // shows the frame after the one just written to the console.
                                    progressDisplay = String.Format("<div class=\"progressBar\">{0}</div> {1} ( {2}% )",
                                            "<span>[</span>" + doneBarLog + remainBarLog + "<span class=\"textRight\">]</span>",
                                            "<span>" + PROGRESS_ANIMATION.Substring(i, 1) + "</span>",
                                            progressValue);
                                    AutomationList.automationRunLog = orgAutomationRunLog + progressDisplay;
                                    Thread.Sleep(100);
                                }

                                // Blanks the console progress line and strips the progress markup
                                // from the log before the outcome is reported.
                                Console.Write("\r {0}            \r", PROGRESS_BAR_REMAINING);
                                AutomationList.automationRunLog = orgAutomationRunLog;

                                if (hasPrgApiError)
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.Error.WriteLine(String.Format("Unexpected Error of API call ({0}). Please view session log for more details.\n", apiurl));
                                    Console.ForegroundColor = ConsoleColor.White;
                                    global.Logger.ShowError(String.Format("Unexpected Error of API call ({0}). Please view session log for more details.\n", apiurl));
                                    AutomationList.automationRunLog += String.Format(String.Format("Unexpected Error of API call ({0}). Please view session log for more details.<br/>", apiurl));
                                    return false;
                                }
                            }

                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Single-call variant: resolves the URL exactly as ExecuteAPIs2 does and returns the API's
        /// own result. When the service or method cannot be found, or the URL is empty, it returns
        /// an object array of false and a message. Exceptions from the API are not caught here, and
        /// neither the error flag nor background progress is checked.
        /// </summary>
        public object ExecuteApiCall(string apiurl, JObject apiparam)
        {
            if (apiurl != "" && apiurl.Length > 0)
            {
                if (apiurl[apiurl.Length - 1] == '/')
                {
                    apiurl = apiurl.Substring(0, apiurl.Length - 1);
                }
                apiurl = !apiurl.StartsWith("/") ? "/" + apiurl : apiurl;
                string targetService = "qualanix" + apiurl.Substring(0, apiurl.LastIndexOf("/")).Replace("/", @".");
                string targetAPI = apiurl.Substring(apiurl.LastIndexOf("/") + 1);
                Type tAPI = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.GetCustomAttributes(false).Any(a => a is QualanixServiceAttribute) && t.FullName.ToLower().Equals(targetService, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (tAPI == null)
                {
                    return new object[] { false, String.Format("Service not found.\nno QualanixService implementation for : {0} ", targetService) };
                }
                var obj = Activator.CreateInstance(tAPI);
                MethodInfo mApi = tAPI.GetMethods().Where(m => m.GetCustomAttributes(false).Any(a => a is QualanixAPIAttribute) && m.Name.ToLower().Equals(targetAPI, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (mApi == null)
                {
                    return new object[] { false, String.Format("API not found.\nno QualanixAPI implementation for : {0} ", targetAPI) };
                }
                Dictionary<string, Object> parameters = new Dictionary<string, object>();
                parameters.Add("postParams", apiparam);
                return mApi.InvokeWithNamedParameters(obj, parameters);
            }
            return new object[] { false, "API not found." };
        }


    }
}
