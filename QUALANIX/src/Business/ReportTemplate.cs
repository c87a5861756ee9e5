/*
 * Lists, deletes and runs report template files (*.ahrqtemp, which hold JSON) kept in two folders:
 * a shared common-data folder for "ahrqqi" templates and a per-user folder for "custom" templates.
 * GetTemplateListWithKeys pages through both folders at once, and each entry is built by parsing
 * the file through GetFileInfo. GetFileInfo also tells RunByTemplate whether a template is
 * patient-level or should be run through ClientApiCall. Folder paths are computed when the
 * instance is built; UpdateUserAppFolder must be called to re-read the user folder after the user
 * data location changes.
 */
using QUALANIX.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;



namespace QUALANIX.Business {
    ///<summary>Singleton class used to handle operations related to Report Templates.</summary>
    public class ReportTemplate {
        private string defaultTempFolder = Path.Combine(@global.CommonAppDataFiles, @global.reportTempDir);
        private string customTempFolder = Path.Combine(@global.UserAppDataFiles,@global.reportTempDir);
        /// <summary>
        /// Lazily created by GetInstance and then reused for every later GetInstance call.
        /// </summary>
        private static ReportTemplate _template;
        //filtered lists
        IEnumerable<ReportTempObj> qualanixFullList;
        IEnumerable<ReportTempObj> customFullList;

        public ReportTemplate()
        {
        
        }

        ///<summary>Retrieves the single instance of ReportTemplate class.</summary>
        public static ReportTemplate GetInstance() {
            if (_template == null) {
                _template = new ReportTemplate();
            }
            return _template;
        }

        ///<summary>Search for temaplate files in provided folder(s) based on provided filter and sort type.</summary>
        ///<return>Return two lists of ReportTempObj</return>

        public object GetTemplateListWithKeys(string filter, string sortType, int ahrqpage, int custompage) {
            // The result has two properties, ahrqqi and custom. Each one is an independent page
            // object, with its own page number, taken from its own folder.
            var dataIndex = new { ahrqqi = GetListWithFilter(filter, sortType, ahrqpage, "ahrqqi", defaultTempFolder, qualanixFullList) , 
                                custom = GetListWithFilter(filter, sortType, custompage, "custom", customTempFolder, customFullList)
            };
            return dataIndex;
        }
        ///<summary>Search template files based on provided filter and sortType under specified folder.</summary>
        ///<return>Returns a filtered array of ReportTempObj</return>
        private object GetListWithFilter(string filter, string sortType, int page, string listType, string tempFolder, IEnumerable<ReportTempObj> tempFullList) {
            // Fixed page size; the page math below depends on it.
            int pageSize = 20;
            int fullCount = 0;
            int count = 0;
            // Stays 1 when the folder holds no matching templates, so an empty folder reports one
            // page with zero results.
            int pagecount = 1;
            // Creating the folder lets Directory.GetFiles below run without throwing on first use.
            if (!Directory.Exists(tempFolder)) {
                Directory.CreateDirectory(tempFolder);
            }
            var tempfiles = Directory.GetFiles(tempFolder, "*.ahrqtemp"); 
            // The list is rebuilt when it is null or when the file count differs from its own
            // count. Its Count() itself enumerates the deferred query.
            if (tempFullList==null || tempFullList.Count() != tempfiles.Count()) { //when list changed
                // The query is deferred: every later Count() or enumeration re-reads and re-parses
                // each file through GetFileInfo. Only files whose JSON tempType equals listType
                // ("ahrqqi" or "custom") are kept.
                tempFullList = tempfiles
                    .Where(data => data != null && File.Exists(data))
                    .Select(data => new { filePath = data, fileName = UppercaseWords(Path.GetFileNameWithoutExtension(data)), fileInfo = GetFileInfo(data), fileModified = File.GetLastWriteTime(data).ToString("yyyyMMddHHmm")})
                    .Where(item=> item!=null && (string)item.fileInfo.GetType().GetProperty("tempType").GetValue(item.fileInfo,null) == listType)
                    .OrderBy(item => item.fileName)
                    .Select(item => new ReportTempObj { filePath = item.filePath, fileName = item.fileName, fileInfo = item.fileInfo, fileModified = item.fileModified });
            }
            IEnumerable<ReportTempObj> lists = tempFullList;
            
            //only get results if tempFullList exists
            if (tempFullList!=null && tempFullList.Count()>0) {
                fullCount = tempFullList.Count(); //get the full count of the lists
                //filter the tempfull list
                if (filter != null && filter!="") {
                    // Case-insensitive substring match on the info object's tempTitle or
                    // description; a property that is missing or null just fails its half of the
                    // test.
                    lists = (from item in lists
                             where item != null && (
                                item.fileInfo.GetType().GetProperty("tempTitle") != null && item.fileInfo.GetType().GetProperty("tempTitle").GetValue(item.fileInfo,null) != null && item.fileInfo.GetType().GetProperty("tempTitle").GetValue(item.fileInfo, null).ToString().ToLower().Contains(filter.ToLower()) ||
                                item.fileInfo.GetType().GetProperty("description") != null && item.fileInfo.GetType().GetProperty("description").GetValue(item.fileInfo,null)!=null && item.fileInfo.GetType().GetProperty("description").GetValue(item.fileInfo,null).ToString().ToLower().Contains(filter.ToLower())
                                )
                             select item);
                }else{
                    lists = (from item in tempFullList
                             where item != null
                             select item);
                }

                //sort by type
                switch (sortType) {
                    // Sort keys are the title-cased file names from UppercaseWords.
                    case "A-Z":
                        lists = (from item in lists
                                 orderby item.fileName
                                 select item);
                        break;
                    case "Z-A":
                        lists = (from item in lists
                                 orderby item.fileName descending
                                 select item);
                        break;
                    case "most_recent":
                        lists = (from item in lists
                                 where item != null
                                 orderby item.fileModified descending
                                 select item);
                        break;
                    case "least_recent":
                        lists = (from item in lists
                                 where item != null
                                 orderby item.fileModified
                                 select item);
                        break;
                    // Any unknown or null sortType falls back to newest first, the same as
                    // "most_recent".
                    default:
                        lists = (from item in lists
                                 where item != null
                                 orderby item.fileModified descending
                                 select item);
                        break;
                }
                // Total after filtering, used for the page count; fullCount above is the total
                // before filtering.
                count = lists.Count(); //get the filtered count
                //calculate pages
                pagecount = (count % pageSize) > 0 ? (count / pageSize) + 1 : (count / pageSize);
                // A requested page past the end is clamped to the last page. If the filter removed
                // everything, pagecount is 0, so the page becomes 0.
                if (pagecount < page) { page = pagecount; }
                //only show filtered list based on page number
                if (page == 1) {
                    lists = lists.Take(pageSize);
                } else if (page == pagecount) {
                    // The last page skips the earlier full pages and keeps the rest: page 3 of 45
                    // items skips 40 and returns 5.
                    lists = lists.Skip((page - 1) * pageSize);
                } else {
                    lists = lists.Skip((page - 1) * pageSize).Take(pageSize);
                }
            }
            // When nothing matched, results is an empty list instead of an empty query, so callers
            // get the same shape either way.
            if (lists != null && lists.Count()>0) {
                return new {
                    results = (from item in lists
                               where item != null
                               select item),
                    page = page,
                    fullCount = fullCount,
                    count = count,
                    pages = pagecount,
                    pageSize = pageSize
                };
            } else {
                return new {
                    results = new List<object>(),
                    page = page,
                    fullCount = fullCount,
                    count = count,
                    pages = pagecount,
                    pageSize = pageSize
                };
            }
        }

        ///<summary>Deletes template file based in the provided file path.</summary>
        public object DeleteTemplate(string filePath) {
            // The default message covers a null path, a missing file, and a path outside both
            // template folders.
            bool isSuccess = false;
            string strResult = "No file is found.";
            // The folder check limits deletion to files under the default or the custom template
            // folder.
            if (filePath != null && File.Exists(filePath) && IsInTemplateFolder(filePath)) {
                try {
                    File.Delete(filePath);
                    isSuccess = true;
                    strResult= "";
                }catch (Exception ex) {
                    // IO and permission errors are returned as the message instead of being thrown
                    // to the caller.
                    strResult = ex.Message;
                }
                
            }
            return new { isSuccess= isSuccess, strResult=strResult };
        }

        ///<summary>Checks whether the provided file path lies inside one of the template folders.</summary>
        private bool IsInTemplateFolder(string filePath) {
            try {
                // GetFullPath resolves relative segments such as "..", so the prefix test below
                // compares real locations.
                string fullPath = Path.GetFullPath(filePath);
                foreach (string folder in new[] { defaultTempFolder, customTempFolder }) {
                    // A trailing separator is appended so a sibling folder with a longer name does
                    // not pass: a folder ".../reports" must not match ".../reportsOld/a.ahrqtemp".
                    // An empty folder setting falls back to the current directory.
                    string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }
            } catch (Exception) {
            }
            return false;
        }

        /// <summary>Execute template based on provided template file path.</summary>
        public object RunByTemplate(string filePath) {
            bool isSuccess = false;
            string strResult = "No file is found.";
            if (filePath != null && File.Exists(filePath)) {
                try {
                    object fileInfo = GetFileInfo(filePath);
                    // GetFileInfo returns its defaults instead of throwing on bad JSON, so
                    // reportType may be empty or null here. Both cases take the API-run branch.
                    string reportType = fileInfo.GetType().GetProperty("reportType").GetValue(fileInfo, null) != null ? fileInfo.GetType().GetProperty("reportType").GetValue(fileInfo, null).ToString().ToUpper() : null;
                    if (reportType != "PATIENT") {
                        var clientapi = new ClientApiCall();
                        // Only ReturnCode.Success counts as success; the detailed failure goes to
                        // the session log, not the message.
                        isSuccess = clientapi.RunApisFromFile(filePath) == ReturnCode.Success;
                        strResult = isSuccess ? "" : "The template could not be run. Please view session log for more details.";
                    } else {
                        isSuccess = true;
                        // For patient reports nothing is run here; strResult carries an object
                        // holding the file path instead of a message.
                        var patientTemplate = new { filePath = filePath };
                        return new { isSuccess = isSuccess, strResult = patientTemplate };
                    }
                } catch (Exception ex) {
                    strResult = ex.Message;
                }
            }
            return new {  isSuccess = isSuccess, strResult = strResult };
        }

        /// <summary>Get all template information from the provided file path.</summary>
        private object GetFileInfo(string fileLoc) {
            // Defaults that are returned for any field not reached before an exception.
            string fileOnlyName = "Unknown";
            string tempType = "";
            string description = "";
            string reportType = "";
            string version = "unknown";
            string inputFile = "";
            Newtonsoft.Json.Linq.JArray apiServices = new Newtonsoft.Json.Linq.JArray();
            string keyToFind = "";
            List<string> includedIndicators = new List<string>();
            try {
                fileOnlyName = UppercaseWords(Path.GetFileNameWithoutExtension(fileLoc));
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(fileLoc));
                tempType = obj.GetValue("tempType", StringComparison.OrdinalIgnoreCase) != null ? (string)obj.GetValue("tempType", StringComparison.OrdinalIgnoreCase) : "";
                description = obj.GetValue("description", StringComparison.OrdinalIgnoreCase) != null ? (string)obj.GetValue("description", StringComparison.OrdinalIgnoreCase) : null;
                reportType = obj.GetValue("reportType", StringComparison.OrdinalIgnoreCase) != null ? (string)obj.GetValue("reportType", StringComparison.OrdinalIgnoreCase) : null;
                version = obj.GetValue("version", StringComparison.OrdinalIgnoreCase) != null ? (string)obj.GetValue("version", StringComparison.OrdinalIgnoreCase) : null;
                inputFile = obj.GetValue("inputFile", StringComparison.OrdinalIgnoreCase) != null ? (string)obj.GetValue("inputFile", StringComparison.OrdinalIgnoreCase) : null;
                apiServices = obj.GetValue("apiServices", StringComparison.OrdinalIgnoreCase) != null ? (Newtonsoft.Json.Linq.JArray)obj.GetValue("apiServices", StringComparison.OrdinalIgnoreCase) : null;
                // For reportType "Hospital" this gives
                // "API/HospitalLevelReportService/SetSelectedIndicators". Only an API entry with
                // that URL (case-insensitive) supplies the indicator modules.
                keyToFind = reportType != null ? "API/" + reportType + "LevelReportService/SetSelectedIndicators" : "";
                // A missing reportType makes these ToUpper calls throw. The catch then returns the
                // values read up to that point.
                if (apiServices != null && reportType.ToUpper() != "PATIENT") {
                    foreach (Newtonsoft.Json.Linq.JObject api in apiServices) {
                        if (((string)api["apiurl"]).Equals(keyToFind, StringComparison.OrdinalIgnoreCase)) {
                            Newtonsoft.Json.Linq.JObject param = api["apiparam"] != null ? (Newtonsoft.Json.Linq.JObject)api["apiparam"] : null;
                            foreach (string module in ((param != null && param["Modules"]!=null) ? (Newtonsoft.Json.Linq.JArray)param["Modules"] : null)) {
                                // Provider-level reports leave out the PQI module.
                                if (reportType.ToLower() == "provider" && module.ToUpper() == "PQI") {
                                } else {
                                    if (!includedIndicators.Contains(module.ToUpper())) {
                                        includedIndicators.Add(module.ToUpper());
                                    }
                                }

                            }
                            // Only the first matching API entry is used.
                            break;
                        }
                    }
                } else { //if patient , then they only have 1 indicator setup
                    // Patient templates take their modules from ReportOptions.GeneratedModules
                    // instead of the API list.
                    if (reportType.ToUpper() == "PATIENT") {
                        Newtonsoft.Json.Linq.JObject reportoptions = obj.GetValue("ReportOptions", StringComparison.OrdinalIgnoreCase) != null ? (Newtonsoft.Json.Linq.JObject)obj.GetValue("ReportOptions", StringComparison.OrdinalIgnoreCase) : null;
                        foreach (string module in (reportoptions!=null && reportoptions.GetValue("GeneratedModules", StringComparison.OrdinalIgnoreCase) != null ? (Newtonsoft.Json.Linq.JArray)reportoptions.GetValue("GeneratedModules", StringComparison.OrdinalIgnoreCase):null)) {
                            if (!includedIndicators.Contains(module.ToUpper())) {
                                includedIndicators.Add(module.ToUpper());
                            }
                        }
                    }
                }
                // Every template info object has this same shape, whether built here or in the
                // catch. GetListWithFilter and RunByTemplate read tempType, description and
                // reportType from it by reflection.
                var data = new { fileName = UppercaseWords(fileOnlyName), tempType = tempType, description = description, reportType = reportType, version = version, inputFile = inputFile, includedIndicators = includedIndicators };
                return data;

            } catch (Exception) {
                // Parse or cast failures still produce a full object, holding whatever was read
                // before the failure.
                var data = new { fileName = UppercaseWords(fileOnlyName), tempType = tempType, description = description, reportType = reportType, version = version, inputFile = inputFile, includedIndicators = includedIndicators };
                return data;
            }
        }

        /// <summary>UppercaseWords( value is a string with words to be converted to uppercase.</summary>
        private string UppercaseWords(string value) {
            char[] array = value.ToCharArray();
            // Handle the first letter in the string.
            if (array.Length >= 1) {
                if (char.IsLower(array[0])) {
                    array[0] = char.ToUpper(array[0]);
                }
            }
            // Scan through the letters, checking for alphabetiacl characters after spaces.
            for (int i = 1; i < array.Length; i++) {
                if (array[i - 1] == ' ') {
                    if (char.IsLower(array[i])) {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }

        /// <summary>
        /// Only the custom folder is recomputed; the default folder keeps the value it had at
        /// construction.
        /// </summary>
        public void UpdateUserAppFolder() {
            customTempFolder = Path.Combine(@global.UserAppDataFiles, @global.reportTempDir);
        }

    }
}
