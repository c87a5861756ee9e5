/*
 * Keeps a JSON catalogue of exported files in a per-user report view folder and hands it to
 * callers as lists of anonymous objects. Reads go through GetAllObjsByFilePath or the paged
 * GetObjFromFile overload, and both reshape each stored entry with GetObjInfo. Writes load the
 * whole list, change it in memory and pass it to RecordAPICalls.SaveToFile as an object with a
 * single "list" property. Callers reach the class through the cached GetInstance object, whose
 * folder path stays fixed from construction until UpdateUserAppFolder recomputes it. OpenFile and
 * OpenFolder act on a listed path without touching the catalogue.
 */
namespace QUALANIX.Business
{
    using QUALANIX.WinQI.Common;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Business logic for the list of exported files.
    /// Reads the exported file entries from the export json file,
    /// adds them to a result list and returns the list.
    /// </summary>
    public class MyExport
    {
        /// <summary>
        /// The Report View folder
        /// </summary>
        private string reportViewFolder = Path.Combine(global.UserAppDataFiles, global.reportViewDir);

        /// <summary>
        /// Used to cache the view business object
        /// </summary>
        private static MyExport _view;

        /// <summary>
        /// Gets an instance of the view business object.
        /// </summary>
        public static MyExport GetInstance()
        {
            // The instance is created on the first call and returned on every later one, so all
            // callers share one reportViewFolder value.
            if (_view == null)
            {
                _view = new MyExport();
            }

            return _view;
        }

        /// <summary>
        /// Retrieves a list of all entries of the export json file.
        /// </summary>
        /// <returns>object -- contains a list of exported files.</returns>
        public object GetReportList()
        {

            // The folder is created up front so a later save can write the catalogue into it; a
            // missing catalogue file on its own just yields an empty list.
            if (!Directory.Exists(this.reportViewFolder))
            {
                Directory.CreateDirectory(this.reportViewFolder);
            }

            var returnResult = new List<object>();

            //get reportlist
            returnResult = this.GetObjFromFile();

            // The list is wrapped as { list = ... } to match the shape the catalogue file is
            // stored in.
            return new { list = returnResult };
        }


        /// <summary>
        /// Returns a paged, filtered and sorted view of every entry; see GetObjFromFile for the
        /// returned fields.
        /// </summary>
        public object GetReportListWithKeys(string filter, string sortType, int page)
        {

            if (!Directory.Exists(this.reportViewFolder))
            {
                Directory.CreateDirectory(this.reportViewFolder);
            }

            return this.GetObjFromFile(filter, sortType, page, "myexport");
        }

        /// <summary>
        /// Pages the same way as GetReportListWithKeys, but keeps only entries whose fileType
        /// contains "automation script" in any letter case, and does not create the folder first.
        /// </summary>
        public object GetAutoObjFromFile(string filter, string sortType, int page)
        {
            return this.GetObjFromFile(filter, sortType, page, "auto"); ;
        }

        /// <summary>
        /// Save content data to json file
        /// </summary>
        /// <param name="item">entry of the exported file</param>
        /// <returns>return saved json data</returns>
        public object SaveToFile(JObject item)
        {
            // In practice "filePath" is required. Its text after the last backslash and before the
            // last dot becomes the fallback name, e.g. "C:\out\report.v2.xlsx" gives "report.v2".
            string filePath = (item.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            string fileName = filePath.Substring(0, filePath.LastIndexOf("."));
            fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
            // When the file exists on disk, Path.GetFileNameWithoutExtension is used instead,
            // which also handles forward slashes.
            var name = (filePath != null && File.Exists(filePath)) ? Path.GetFileNameWithoutExtension(filePath) : fileName;
            string fileDescript = (item.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            string fileType = (item.GetValue("fileType", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("fileType", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            // The timestamp is a fixed-width run of digits, so plain string ordering of exportDate
            // in GetObjFromFile matches time order.
            string exportDate = DateTime.Now.ToString("yyyyMMddHHmmss");
            string version = global.ReleaseVersion;
            string inputFile = global.options.SelectedInputFilename;
            string savedPath = Path.Combine(this.reportViewFolder, global.myExportFile);

            // The list comes back through GetObjInfo, so stored names are rewritten with
            // capitalised words each time the catalogue is saved again.
            List<object> returnResult = new List<object>();
            //get reportlist
            returnResult = this.GetObjFromFile();

            // At most one earlier entry for the same path is removed, comparing without case.
            // Breaking right after Remove stops the enumeration from continuing over the changed
            // list.
            foreach (object obj in returnResult)
            {
                // Reflection works here because GetObjInfo returns anonymous objects that all
                // expose a filePath property.
                if (((string)obj.GetType().GetProperty("filePath").GetValue(obj, null)).Equals(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    returnResult.Remove(obj);
                    break;
                }
            }
            // A re-export therefore moves the entry to the end of the stored list with a fresh
            // exportDate, instead of adding a duplicate.
            returnResult.Add(new { fileName = name, filePath = filePath, fileDescript = fileDescript, fileType = fileType, exportDate = exportDate, version = version, inputFile = inputFile });

            return RecordAPICalls.SaveToFile(new { list = returnResult}, savedPath);
        }

        /// <summary>
        /// Removes the entry for the path from the catalogue and deletes the file itself. A path
        /// with no entry still has its file deleted, and the unchanged list is rewritten.
        /// </summary>
        public object DeleteFromFile(string filePath)
        {
            if (filePath == null)
            {
                return new { result = false, resultData = "File Path is missing." };
            }
            string savedPath = Path.Combine(this.reportViewFolder, global.myExportFile);

            List<object> returnResult = new List<object>();
            //get reportlist
            returnResult = this.GetObjFromFile();

            foreach (object obj in returnResult)
            {
                if (((string)obj.GetType().GetProperty("filePath").GetValue(obj, null)).Equals(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    returnResult.Remove(obj);
                    break;
                }
            }

            // The file is deleted before the catalogue is written. If deletion throws, the stored
            // list keeps the entry and the exception message is returned in resultData.
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                return RecordAPICalls.SaveToFile(new { list = returnResult }, savedPath);

            } catch (Exception e)
            {
                return new { result = false, resultData = e.Message };
            }
            
        }

        /// <summary>
        /// Returns { result = true } once Process.Start has been handed the path; a null or
        /// nonexistent path gives result false with a message.
        /// </summary>
        public object OpenFile(string filePath)
        {
            if (filePath == null)
            {
                return new { result = false, resultData = "File Path is missing." };
            }

            if (File.Exists(filePath))
            {
                System.Diagnostics.Process.Start(filePath);
                return new { result = true };
            }
            else
                return new { result = false, resultData = "The file does not exist." };
        }

        public object OpenFolder(string filePath)
        {
            // Each pair of backslashes is collapsed into one, so a path with doubled separators
            // such as "C:\\out\\a.txt" becomes "C:\out\a.txt" before the existence check.
            string filePath2 = filePath?.Replace("\\\\", "\\");
            if (filePath2 == null)
            {
                return new { result = false, resultData = "File Path is missing."};
            }
            if (File.Exists(filePath2))
            {
                QUALANIX.Business.OpenFolder.OpenFolderAndSelectFile(filePath2);
                return new { result = true };
            }
            else
                return new { result = false, resultData = "The file does not exist." };
        }

        /// <summary>
        /// Reads the whole catalogue unpaged, in stored order; the save and delete methods use
        /// this.
        /// </summary>
        private List<object> GetObjFromFile()
        {
            string savedPath = Path.Combine(this.reportViewFolder, global.myExportFile);
            return GetAllObjsByFilePath(savedPath);
        }

        /// <summary>
        /// get Obj data from Json
        /// </summary>
        /// <param name="filter">filtering keyword</param>
        /// <param name="sortType">sorting type: A-Z, Z-A, most_recent, least_recent; any other sorts by most recent</param>
        /// <param name="page">current page</param>
        /// <returns>object of {"list","page","totalRecords","records","totalPages","perPageCount"}</returns>
        private object GetObjFromFile(string filter, string sortType, int page, string listType)
        {
            // Works in fixed stages: optional automation-script restriction, text filter, sort,
            // then page slicing. When the catalogue file is missing or its "list" is absent or
            // empty, the result is an empty list with page unchanged, zero counts and totalPages
            // 1.
            string savedPath = Path.Combine(this.reportViewFolder, global.myExportFile);

            List<object> returnResult = new List<object>();
            int rows = 20;// Default number of records per page
            // totalRecords in the result carries this count: entries left after the
            // automation-script restriction but before the text filter.
            int perPageCount = 0;// Number of records before filtering
            int records = 0;// Total number of records
            int totalPages = 1;// Number of total pages

            if (File.Exists(savedPath))
            {
                JObject jsonData = JObject.Parse(File.ReadAllText(savedPath));
                // Entries live under the "list" key (as SaveToFile writes them), matched in any letter case.
                var jsonObjs = (jsonData.GetValue("list", StringComparison.OrdinalIgnoreCase) != null) ? jsonData.GetValue("list", StringComparison.OrdinalIgnoreCase).Value<JArray>() : null;
                JArray resultObjs = new JArray();
                if (jsonObjs != null && jsonObjs.Count > 0)
                {
                    if (listType == "auto")
                    {
                        jsonObjs = new Newtonsoft.Json.Linq.JArray(
                                    jsonObjs.Where(obj => obj["fileType"] != null && obj["fileType"].Value<string>() != null && obj["fileType"].Value<string>().ToLower().Contains("automation script")));
                        
                    }
                    perPageCount = jsonObjs.Count;

                    // The filter text matches, ignoring case, anywhere in fileName or
                    // fileDescript, or in fileType when the entry has one.
                    if (filter != null && filter != "")
                    {
                        resultObjs = new JArray((jsonObjs.Where(
                            obj => obj["fileName"].Value<string>().ToLower().Contains(filter.ToLower()) || obj["fileDescript"].Value<string>().ToLower().Contains(filter.ToLower())
                            || (obj["fileType"] != null && obj["fileType"].Value<string>() != null && obj["fileType"].Value<string>().ToLower().Contains(filter.ToLower())))));
                    }
                    else
                    {
                        resultObjs = jsonObjs;
                    }

                    // Any unrecognised sortType, including null, falls to the default and sorts
                    // newest first, like "most_recent".
                    switch (sortType)
                    {
                        case "A-Z":
                            resultObjs = new JArray(resultObjs.OrderBy(obj => (string)obj["fileName"]));
                            break;
                        case "Z-A":
                            resultObjs = new JArray(resultObjs.OrderByDescending(obj => (string)obj["fileName"]));
                            break;
                        case "most_recent":
                            resultObjs = new JArray(resultObjs.OrderByDescending(obj => (string)obj["exportDate"]));
                            break;
                        case "least_recent":
                            resultObjs = new JArray(resultObjs.OrderBy(obj => (string)obj["exportDate"]));
                            break;
                        default:
                            resultObjs = new JArray(resultObjs.OrderByDescending(obj => (string)obj["exportDate"]));
                            break;
                    }

                    records = resultObjs.Count;
                    // This is ceiling division. For 45 matches at 20 rows, 45 / 20 = 2, plus one
                    // for the remainder of 5, gives 3 pages; 40 matches give exactly 2.
                    totalPages = (records % rows) > 0 ? (records / rows) + 1 : (records / rows);

                    // A page beyond the last is clamped to it, so asking for page 5 of 3 returns
                    // page 3.
                    if (totalPages < page)
                    {
                        page = totalPages;
                    }

                    // Page 1 takes the first 20. The last page skips (page - 1) * 20 and keeps the
                    // rest, e.g. page 3 of 45 skips 40 and returns 5. With no matches, totalPages
                    // and page are both 0, and the last-page branch skips a negative count over an
                    // empty sequence, giving an empty list.
                    if (page == 1)
                    {
                        resultObjs = new JArray(resultObjs.Take(rows));
                    }
                    else if (page == totalPages)
                    {
                        resultObjs = new JArray(resultObjs.Skip((page - 1) * rows));
                    }
                    else
                    {
                        resultObjs = new JArray(resultObjs.Skip((page - 1) * rows).Take(rows));
                    }
                }

                if (resultObjs != null && resultObjs.Count > 0)
                {
                    foreach (JObject obj in resultObjs)
                    {
                        var objInfo = this.GetObjInfo(obj);
                        if (objInfo != null)
                        {
                            returnResult.Add(objInfo);
                        }
                    }
                }
            }
            // perPageCount in the result carries the page size, totalRecords carries the
            // pre-filter count, and records carries the filtered count.
            return new { list = returnResult, page = page, totalRecords = perPageCount, records = records, totalPages = totalPages, perPageCount = rows };
        }

        /// <summary>
        /// Copies the seven known fields, matching keys in any letter case. A missing key becomes
        /// null, except a missing fileName, which becomes "unknown" and then "Unknown".
        /// </summary>
        private object GetObjInfo(JObject item)
        {
            string fileName = (item.GetValue("fileName", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("fileName", StringComparison.OrdinalIgnoreCase).Value<string>():  "unknown";
            string filePath = (item.GetValue("filePath", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("filePath", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            string fileDescript = (item.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("fileDescript", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            string fileType = (item.GetValue("fileType", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("fileType", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            string exportDate = (item.GetValue("exportDate", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("exportDate", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            string version = (item.GetValue("version", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("version", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
            string inputFile = (item.GetValue("inputFile", StringComparison.OrdinalIgnoreCase) != null) ? item.GetValue("inputFile", StringComparison.OrdinalIgnoreCase).Value<string>() : null;
             
            // Only fileName is reformatted; the other values pass through as read.
            return new { fileName = UppercaseWords(fileName), filePath = filePath, fileDescript= fileDescript, fileType= fileType, exportDate = exportDate, version= version, inputFile = inputFile};
        }

        /// <summary>
        /// Uppercases the first letter of each word.
        /// </summary>
        /// <param name="value">text to change</param>
        /// <returns>the changed text, or "Unknown" on failure</returns>
        private string UppercaseWords(string value)
        {


            // A null value makes ToCharArray throw, and the catch turns that into "Unknown", so an
            // entry whose fileName is JSON null still gets a name.
            try
            {
                char[] array = value.ToCharArray();
                // Handle the first letter in the string.
                if (array.Length >= 1)
                {
                    if (char.IsLower(array[0]))
                    {
                        array[0] = char.ToUpper(array[0]);
                    }

                }
                // Scan through the letters, checking for spaces.
                // ... Uppercase the lowercase letters following spaces.
                for (int i = 1; i < array.Length; i++)
                {
                    // Only a plain space starts a new word, so "my-report_v2 final" becomes
                    // "My-report_v2 Final". Letters that are already uppercase are left as they
                    // are.
                    if (array[i - 1] == ' ')
                    {
                        if (char.IsLower(array[i]))
                        {
                            array[i] = char.ToUpper(array[i]);
                        }
                    }
                }
                return new string(array);
            } catch
            {
                return "Unknown";
            }

        }

        /// <summary>
        /// Get obj data from Json
        /// </summary>
        /// <param name="filePath">json path</param>
        /// <returns>return list of entry objects</returns>
        public List<object> GetAllObjsByFilePath(string filePath)
        {
            // Reads any JSON file laid out as { "list": [...] }. A missing file, or a missing or
            // empty list, gives an empty result.
            string savedPath = filePath;
            List<object> returnResult = new List<object>();
            if (File.Exists(savedPath))
            {
                JObject jsonData = JObject.Parse(File.ReadAllText(savedPath));
                JArray jsonObjs = (jsonData.GetValue("list", StringComparison.OrdinalIgnoreCase) != null) ? jsonData.GetValue("list", StringComparison.OrdinalIgnoreCase).Value<JArray>() : null;
                if (jsonObjs != null && jsonObjs.Count > 0)
                {
                    foreach (JObject obj in jsonObjs)
                    {
                        var objInfo = this.GetObjInfo(obj);
                        if (objInfo != null)
                        {
                            returnResult.Add(objInfo);
                        }
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Recomputes the folder from the current global values; otherwise the cached instance
        /// keeps the path it had when first created.
        /// </summary>
        public void UpdateUserAppFolder()
        {
            this.reportViewFolder = Path.Combine(global.UserAppDataFiles, global.reportViewDir);
        }

    }
}
