/*
 * Manages a folder of JSON automation scripts with the ".qualanix" extension: it lists them with
 * filtering, sorting and paging, imports an outside script, turns the recorded API log into a new
 * script, and runs a script. The listing reads each file through GetFileInfo and UppercaseWords
 * and keeps the resulting query in autoFullList between calls. A run happens on a background
 * thread in RunScriptFromUI, which rewrites the static automationRunLog for
 * GetRunAutomationScriptLog to return and then calls JavaScript in the window. The folder path is
 * fixed when the object is built, and UpdateUserAppFolder must be called to follow a later change
 * of global.UserAppDataFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUALANIX.Models;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Threading;


namespace QUALANIX.Business
{
    public class AutomationList
    {
        /// <summary>
        /// Shared instance, created by the first GetInstance call and returned by every later one.
        /// </summary>
        private static AutomationList _autoList;
        private string autoScriptFolder = Path.Combine(global.UserAppDataFiles, global.autoScriptDir);
        /// <summary>
        /// Static, so it is shared by every instance. It holds HTML fragments: RunScriptFromUI
        /// clears it and appends to it, and GetRunAutomationScriptLog hands it out as it stands at
        /// that moment.
        /// </summary>
        public static string automationRunLog = "";
        public AutomationList()
        {

        }
        public static AutomationList GetInstance()
        {
            if (_autoList ==null )
            {
                _autoList = new AutomationList();
            }

            return _autoList;
        }

        /// <summary>
        /// Holds a deferred LINQ query, not a list, so each Count() or enumeration of it below runs
        /// the query again and re-reads and re-parses every file.
        /// </summary>
        IEnumerable<AutoScriptListObj> autoFullList;
        /// <summary>
        /// Returns an anonymous object with the page's items and the paging numbers. Page size is
        /// fixed at 20. For example, 45 matches give pageCount 3: page 2 skips 20 and takes 20, and
        /// a requested page 5 is clamped to 3 and returns items 41 to 45.
        /// </summary>
        public object GetAutoObjFromFile(string filter, string sortType, int page)
        {
            int total = 0;
            int number = 0;
            int count = 0;
            int pageCount = 1;
            var per_num = 20;

            if (!Directory.Exists(autoScriptFolder))
            {
                Directory.CreateDirectory(autoScriptFolder);
            }

            var files = Directory.GetFiles(autoScriptFolder, "*.qualanix");

            // The query is rebuilt when there is none yet or when the number of script files on
            // disk has changed. A file edited in place keeps the same count and does not trigger a
            // rebuild.
            if (autoFullList == null || autoFullList.Count() != files.Count())
            {

                // Dates are formatted as "yyyyMMddHHmm" strings, so ordinary string ordering on
                // exportDate below is also chronological ordering.
                autoFullList = files
                                .Where(data => data != null && File.Exists(data))
                                .Select(data =>
                                {
                                    return new { 
                                                fileName = UppercaseWords(Path.GetFileNameWithoutExtension(data)),
                                                filePath = data, 
                                                fileInfo = GetFileInfo(data) ,
                                                fileModified = File.GetLastWriteTime(data).ToString("yyyyMMddHHmm")                                                 
                                    };
                                }).Where(item => item != null)
                                .Select(item => {
                                    return new AutoScriptListObj
                                    {
                                        fileName = UppercaseWords(item.fileName.ToString()),
                                        filePath = item.filePath,
                                        fileDescript =  item.fileInfo.GetType().GetProperty("automationDesc").GetValue(item.fileInfo, null).ToString(),
                                        fileType = item.fileInfo.GetType().GetProperty("automationType").GetValue(item.fileInfo, null).ToString(),
                                        exportDate = item.fileModified,
                                        createdBy = item.fileInfo.GetType().GetProperty("createdBy").GetValue(item.fileInfo, null).ToString(),
                                        version = item.fileInfo.GetType().GetProperty("version").GetValue(item.fileInfo, null).ToString(),
                                        inputFile = item.fileInfo.GetType().GetProperty("inputFile").GetValue(item.fileInfo, null).ToString()

                                    };
                                });
            }
           
            IEnumerable<AutoScriptListObj> res = autoFullList;

            if (autoFullList != null && autoFullList.Count() > 0 )
            {
                // total counts every script. number, set later, counts only those left after the
                // filter.
                total = autoFullList.Count();

                if (((filter != null) && (filter != "")))
                {
                    // The filter is a case-insensitive substring match against either the display
                    // name or the description.
                    res = res.Where(item => item != null && ((item.fileName.ToString().ToLower().Contains(filter.ToLower())) || (item.fileDescript.ToString().ToLower().Contains(filter.ToLower()))));
                }
                else
                {
                    // This ordering is replaced by the switch below, which sorts again in every
                    // branch.
                    res = autoFullList.Where(item => item != null).OrderByDescending(item => item.exportDate);
                }

                // A null or unrecognised sortType falls to the default branch, which gives the
                // same newest-first order as "most_recent".
                switch (sortType)
                {
                    case "A-Z":
                        res = res.OrderBy(item => item.fileName);
                        break;
                    case "Z-A":
                        res = res.OrderByDescending(item => item.fileName);
                        break;
                    case "most_recent":
                        res = res.Where(item => item != null).OrderByDescending(item => item.exportDate);
                        break;
                    case "least_recent":
                        res = res.Where(item => item != null).OrderBy(item => item.exportDate);
                        break;
                    default:
                        res = res.Where(item => item != null).OrderByDescending(item => item.exportDate);
                        break;
                }
                                    

                number = res.Count();
                // Ceiling division. With 40 matches, 40 % 20 is 0, so pageCount is 2. With 41
                // matches it is 3. When nothing matches, pageCount is 0, and the clamp below then
                // sets page to 0 as well.
                pageCount = (number % per_num > 0) ? (number / per_num + 1) : (number / per_num);


                // A page past the end is pulled back to the last page.
                if (pageCount < page)
                {
                    page = pageCount;
                }

                // The last page uses Skip alone because it can hold fewer than per_num items. A
                // page below 1 falls to the last branch, where a negative Skip skips nothing, so
                // it yields the first 20 items.
                if (page == 1)
                {
                    res = res.Take(per_num);
                }
                else if (page == pageCount)
                {
                    res = res.Skip((page - 1) * per_num);
                }
                else
                {
                    res = res.Skip((page - 1) * per_num).Take(per_num);
                }
            }

            
            if (res != null && res.Count() > 0)
            {
                return new { data = res.Where(item => item != null), page = page, total = total, number = number, pageCount = pageCount, per_num = per_num };
            }
            
            // An empty or fully filtered list still returns the same shape, with data as an empty
            // list, so callers can read the paging fields either way.
            return new { data = new List<object>(), page = page, total = total, number = number, pageCount = pageCount, per_num = per_num };
        }


        /// <summary>
        /// Copies an outside script into the script folder under its own file name, overwriting
        /// automationDesc with fDescription and createdBy with "User Imported". Problems are
        /// returned as { success = false, message } instead of being thrown. The extension is kept
        /// as given, and the listing searches only "*.qualanix".
        /// </summary>
        public object UploadAutoScript(string oriFilePath, string fDescription)
        {
            if (!Directory.Exists(autoScriptFolder))
            {
                Directory.CreateDirectory(autoScriptFolder);
            }

            // Only the empty string is rejected here. A null path fails in Path.GetFileName with
            // an exception that this method does not catch.
            if (oriFilePath == "")
            {
                return new { success = false, message = "You did not select a file. Please select a file and try again."};
            }


            var fName = Path.GetFileName(oriFilePath);

            var fLoc = Path.Combine(autoScriptFolder, fName.Trim());
            if (File.Exists(fLoc))
            {
                return new { success = false, message = "There is an automation script file with the same name already exists. Please rename your script file or select another file and try again." };
            }

            try
            {
                JObject jObj = JObject.Parse(File.ReadAllText(oriFilePath));
                // The lookup ignores case, but the assignment uses the exact key. The fields are
                // changed only when the source file already has them.
                if (jObj.GetValue("automationDesc" , StringComparison.OrdinalIgnoreCase) != null)
                    jObj["automationDesc"] = fDescription;

                if (jObj.GetValue("createdBy", StringComparison.OrdinalIgnoreCase) != null)
                    jObj["createdBy"] = "User Imported";

                File.WriteAllText(fLoc, jObj.ToString());

                return new { success = true };
            }
            catch (System.Exception ex)
            {
                return new { success = false, message = ex.Message};
            }
        }

        /// <summary>
        /// Builds a script from the recording log at global.autoFilePath and saves it under fName
        /// plus ".qualanix". Duplicate names and an empty log are refused with a message.
        /// </summary>
        public object SaveRecordingFile(string fName, string fDescription)
        {

            if (!Directory.Exists(autoScriptFolder))
            {
                Directory.CreateDirectory(autoScriptFolder);
            }

            if (fName == "")
            {
                return new { success = false, message = "You did not enter a file name. Please enter a file name and try again."};
            }

            // The extension is appended so that the listing's "*.qualanix" search finds the saved
            // file.
            fName = fName.Trim() + ".qualanix";
            var fLoc = Path.Combine(autoScriptFolder, fName);
            if (File.Exists(fLoc))
            {
                return new { success = false, message = "The name of automation script file is already exist! Please rename your scritp file name and try again." };
            }

            try
            {
                //open recording file
                string fileString = File.ReadAllText(global.autoFilePath);

                if (fileString.Length == 0)
                {
                    return new { success = false, message = "Unable to save the file. No API Service was recorded. Please record some action before saving the script." };
                }

                fileString = fileString.TrimEnd();
                // The log holds comma-separated JSON objects, usually ending in a comma. TrimEnd
                // with that character removes all trailing commas, so "{a},{b}," becomes
                // "{a},{b}", which is placed inside the apiServices array below.
                var fStr = (fileString[fileString.Length - 1] == ',') ? fileString.TrimEnd(fileString[fileString.Length - 1]) : fileString;

                // convert text to json object and fill required info: version qualanix info...
                JObject jObj = JObject.Parse(String.Format(@"{{""automation"": ""record and play"",
                                                                ""createdBy"": ""System recorded"",
                                                                ""automationDesc"": {0},
                                                                ""version"": ""{1}"",
                                                                ""apiServices"": [{2}]
                                                              }}", JsonConvert.ToString(fDescription ?? ""), global.ReleaseVersion,fStr ));

                // save recording file
                File.WriteAllText(fLoc, JsonConvert.SerializeObject(jObj, Formatting.Indented));

                return new { success = true };
            }
            catch (System.Exception ex)
            {
                return new { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Returns at once while the script runs. The thread is marked as a background thread, so
        /// it does not keep the process alive. SetApartmentState has to be called before Start,
        /// which is why the thread is built, set up and started in three separate steps.
        /// </summary>
        public void RunAutomationScript(string fileLoc)
        {
            var thread = new Thread(() => RunScriptFromUI(fileLoc)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public object GetRunAutomationScriptLog()
        {
            return new { data = automationRunLog};
        }

        /// <summary>
        /// Reads the script's header fields and any input file it selects. On any exception it
        /// returns whatever values were assigned before the failure. A missing "createdBy" stays
        /// "unknown", while a missing "automation" or "version" becomes an empty string.
        /// </summary>
        private object GetFileInfo(string fileLoc)
        {
            string automationType = "unknown";
            string automationDesc = "";
            string createdBy = "unknown";
            string version = "unknown";
            string inputfile = "";
            try
            {
                JObject jObj = JObject.Parse(File.ReadAllText(fileLoc));
                createdBy = (jObj.GetValue("createdBy", StringComparison.OrdinalIgnoreCase) != null) ? jObj.GetValue("createdBy", StringComparison.OrdinalIgnoreCase).Value<string>() : "unknown";
                automationType =  (jObj.GetValue("automation", StringComparison.OrdinalIgnoreCase) != null) ? jObj.GetValue("automation", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                automationDesc = (jObj.GetValue("automationDesc", StringComparison.OrdinalIgnoreCase) != null) ? jObj.GetValue("automationDesc", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                version = (jObj.GetValue("version", StringComparison.OrdinalIgnoreCase) != null) ? jObj.GetValue("version", StringComparison.OrdinalIgnoreCase).Value<string>() : "";

                inputfile = "";
                var apiServices = (jObj.GetValue("apiServices", StringComparison.OrdinalIgnoreCase) != null) ? jObj.GetValue("apiServices", StringComparison.OrdinalIgnoreCase).Value<JArray>() : null;
                string selectInputFileApi = "api/SelectInputFileService/SelectFile";
                if (apiServices != null)
                {
                    // When several entries call the select-file service, the last one's
                    // "selectFile" value wins. An entry without "apiurl" throws, which lands in
                    // the catch with inputfile still empty.
                    foreach (JObject api in apiServices)
                    {
                        if (api["apiurl"].Value<string>().Equals(selectInputFileApi, StringComparison.OrdinalIgnoreCase))
                        {
                            var apiParam = (api["apiparam"] != null) ? api["apiparam"].Value<JObject>() : null;
                            inputfile = (apiParam != null && apiParam["selectFile"] != null) ? apiParam["selectFile"].Value<String>() ?? "" : "";
                        }
                    }
                }


                return new { automationType = automationType, automationDesc = automationDesc, createdBy = createdBy, version = version, inputFile = inputfile};
            }
            catch (Exception)
            {
                return new { automationType = automationType, automationDesc = automationDesc, createdBy = createdBy, version = version, inputFile = inputfile };
            }
        }

       

        /// <summary>
        /// Capitalises the first character and every character that follows a space. For example,
        /// "my test script" becomes "My Test Script", but "my_test" becomes "My_test" because only
        /// the space character counts as a word break.
        /// </summary>
        private string UppercaseWords(string value)
        {
            char[] array = value.ToCharArray();

            // Handle the first letter in the string. 
            if (array.Length >= 1)
            {
                if (Char.IsLower(array[0]))
                {
                    array[0] = Char.ToUpper(array[0]);
                }
            }
            else
            {
                return value;
            }
                
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                {
                    if (Char.IsLower(array[i]))
                    {
                        array[i] = Char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }

        /// <summary>
        /// Runs on the thread started by RunAutomationScript. It clears automationRunLog, hands the
        /// file to the RunAutomation instance, records success or failure in the console, the
        /// logger and automationRunLog, and then calls three JavaScript functions in the window.
        /// </summary>
        private void RunScriptFromUI(string fileLoc)
        {
            global.Logger.Log("\n\n-----Automation Run from UI at: " + DateTime.Now.ToString() + "-----\n");

            automationRunLog = "";
            Console.WriteLine("\n-----QUALANIX QI Automation Mode-----");
            Console.WriteLine("");

            automationRunLog = "<p>-----QUALANIX QI Automation Mode-----</p>";

            var ra = RunAutomation.GetInstance(fileLoc);
            // The instance returned by GetInstance is also pointed at fileLoc through
            // resetAutoFileLoc before startAutomation is called.
            ra.resetAutoFileLoc(fileLoc);
            var runRes = ra.startAutomation();

            if (runRes== ReturnCode.Success)
            {
                Console.WriteLine("Automation Process completed successfully.");
                global.Logger.Log("-----Automation Process completed successfully.-----\n\n");

                automationRunLog += "Automation Process completed successfully.<br/>";
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Automation Process Failed.");
                // The console colour is set back to White, not to the colour it had before the
                // failure message.
                Console.ForegroundColor = ConsoleColor.White;

                global.Logger.Log("-----Automation Process Failed.-----\n\n");
                automationRunLog += "Automation Process Failed.<br/>";
            }

            // These calls run in order after every run, whatever the result: clear dialogs,
            // refresh the dashboard, then show the session log.
            Settings settings = new Settings();
            settings.callJavascriptInWindow("vm.clearAllDialog();");
            settings.callJavascriptInWindow("vm.refreshdashboard();");
            settings.callJavascriptInWindow("vm.viewSessionLog();");


        }

        /// <summary>
        /// Recomputes the folder from the current global values. The cached autoFullList query is
        /// left as it is.
        /// </summary>
        public void UpdateUserAppFolder()
        {
            autoScriptFolder = Path.Combine(global.UserAppDataFiles, global.autoScriptDir);
        }
    }
}
