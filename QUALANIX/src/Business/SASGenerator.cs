/*
 * Builds SAS program packages from template files by filling in configuration values, and manages
 * the saved configurations that record each run. One shared instance holds the current settings in
 * configDict. LoadSASConfig or GetSASConfig fill it from a JSON file, UpdateSASConfig merges
 * client values into it, and GenerateFiles uses it. GenerateFiles derives extra keys, copies the
 * selected module folders from the common SASCODE template tree into the target folder with #key#
 * placeholders replaced, then saveConfig writes the settings as a timestamped .sasconfig file and
 * clears configDict. GetSASConfigFiles and GetFileInfo page and summarize those saved files, and
 * the other methods serve stratifier lists, folder listings, opening the output folder and
 * deleting files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace QUALANIX.Business
{

    public class SASGenerator
    {
        #region Singleton
        /// <summary>
        /// Created on the first GetInstance call and returned to every later caller, so configDict
        /// and the cached file list persist between requests.
        /// </summary>
        private static SASGenerator _SASGenerator;
        /// <summary>
        /// Deferred LINQ query over the saved .sasconfig paths; each enumeration or Count() runs it
        /// again, reading every file through GetFileInfo.
        /// </summary>
        private IEnumerable<object> alluserconfigfiles;

        public static SASGenerator GetInstance()
        {
            if (_SASGenerator == null)
            {
                _SASGenerator = new SASGenerator();
            }
            return _SASGenerator;
        }
        #endregion

        #region properties
        /// <summary>
        /// Current settings, name to value, shared by the load, update, generate and save steps;
        /// saveConfig empties it after each generated package.
        /// </summary>
        private Dictionary<string, string> configDict = new Dictionary<string, string>();
        /// <summary>
        /// Settings from the default file, filled once by GetSASConfig and then kept so the client
        /// can compare against them.
        /// </summary>
        private Dictionary<string, string> defaultConfigDict = new Dictionary<string, string>();
        /// <summary>
        /// Per-user folder of saved .sasconfig files; UpdateUserAppFolder recomputes it when the
        /// user data location changes.
        /// </summary>
        private string sasconfigfolder = Path.Combine(QUALANIX.global.UserAppDataFiles, @"appfiles\sasConfig\");
        /// <summary>
        /// Default settings file stored next to the executing assembly; read when LoadSASConfig
        /// gets an empty path and whenever GetSASConfig finds a dictionary empty.
        /// </summary>
        private string defaultConfigFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"SASConfig\default.sasconfig");
        /// <summary>
        /// Population file name that GenerateFiles writes into popFile when popOption is "0".
        /// </summary>
        private string populationfile = "pop95t15.txt";


        /// <summary>
        /// List of variables which no longer need to be stored.
        /// They are added automatically in the config file
        /// </summary>
        private List<string> systemVars = new List<string> { "dischargeName", "dischargeFolder" };

        #endregion

        #region Methods

        #region public
        /// <summary>
        /// Returns one page of saved configurations, twenty per page, with paging totals; each item
        /// carries the path, the write time and the summary from GetFileInfo.
        /// </summary>
        public object GetSASConfigFiles(string filter, string sortType, int page)
        {
            int countPerPage = 20;
            int totalCount = 0;
            int itemCount = 0;
            int totalPage = 1;

            // Creating the folder first keeps Directory.GetFiles from throwing on a first run.
            if (!Directory.Exists(sasconfigfolder))
            {
                Directory.CreateDirectory(sasconfigfolder);
            }

            var myItems = Directory.GetFiles(sasconfigfolder, "*.sasconfig");

            // The query is rebuilt only when the number of files on disk differs from the cached
            // count; otherwise the earlier query over the earlier path array is reused.
            if (alluserconfigfiles == null || alluserconfigfiles.Count() != myItems.Count())
            {
                // createDate is the display form of the write time; sortTime is a sortable string
                // to the minute.
                alluserconfigfiles = myItems
                                            .Where(data => data != null && File.Exists(data))
                                            .Select(data =>
                                            new
                                            {
                                                filePath = data,
                                                createDate = File.GetLastWriteTime(data).ToString("MM/dd/yyyy hh:mm:ss tt"),
                                                fileInfo = GetFileInfo(data),
                                                sortTime = File.GetLastWriteTime(data).ToString("yyyyMMddHHmm")
                                            });
            }
            var filteredItems = alluserconfigfiles;

            if (alluserconfigfiles != null && alluserconfigfiles.Count() > 0)
            {
                totalCount = alluserconfigfiles.Count();
                // Drops null items only, so itemCount equals totalCount here.
                filteredItems = alluserconfigfiles.Where(item => item != null);

                itemCount = filteredItems.Count();

                // Ceiling division: 45 items give 45 % 20 = 5, so 45 / 20 + 1 = 3 pages; 40 items
                // give exactly 2.
                totalPage = itemCount % countPerPage > 0 ? itemCount / countPerPage + 1 : itemCount / countPerPage;

                // A page past the end is clamped to the last page, and page is returned so the
                // client sees the page actually served.
                if (totalPage < page)
                {
                    page = totalPage;
                }

                // Page 1 takes the first 20. The last page skips the earlier pages and keeps the
                // rest, so page 3 of 45 skips 40 and yields 5. Middle pages skip and take 20. A
                // page below 1 falls to the last branch, where a negative Skip skips nothing, so
                // it yields the first 20.
                if (page == 1)
                {
                    filteredItems = filteredItems.Take(countPerPage);
                }
                else if (page == totalPage)
                {
                    filteredItems = filteredItems.Skip((page - 1) * countPerPage);
                }
                else
                {
                    filteredItems = filteredItems.Skip((page - 1) * countPerPage).Take(countPerPage);
                }
            }

            // Paging follows the directory listing order; only the items on this page are then
            // sorted newest first.
            if (filteredItems != null && filteredItems.Count() > 0)
            {
                // Items are anonymous objects typed as object, so filePath is read by reflection
                // to get each file's last write time.
                var sortedItems = filteredItems.OrderByDescending(x => File.GetLastWriteTime(x.GetType().GetProperty("filePath").GetValue(x, null).ToString()));
                return (new { myItems = sortedItems, page, totalCount, itemCount, totalPage, countPerPage });
            }
            else
            {
                // With no saved files, an empty list is returned with the requested page and
                // totalPage 1.
                return (new { myItems = new List<object>(), page = page, totalCount, itemCount, totalPage, countPerPage });
            }
        }

        /// <summary>
        /// Reports whether the user has saved at least one configuration, creating the folder if
        /// needed.
        /// </summary>
        public object HasUsersetup()
        {
            if (!Directory.Exists(sasconfigfolder))
            {
                Directory.CreateDirectory(sasconfigfolder);
            }

            if (Directory.GetFiles(sasconfigfolder, "*.sasconfig").Count() > 0)
            {
                return (new { success = true });
            }
            else
            {
                return (new { success = false });
            }

        }

        /// <summary>
        /// Replaces configDict with the name/value pairs in the config array of a saved file, or of
        /// the default file when filePath is empty.
        /// </summary>
        public object LoadSASConfig(string filePath)
        {
            string readPath = "";

            if (filePath == "")
            {
                readPath = defaultConfigFileName;
            }
            else
            {
                readPath = filePath;
            }

            try
            {
                String json = File.ReadAllText(readPath);
                JObject root = JObject.Parse(json);
                JToken array = root.GetValue("config");
                // Cleared only after the file was read and parsed, so a missing or malformed file
                // leaves the previous settings in place.
                configDict.Clear();

                foreach (JToken item in array)
                {
                    // A repeated name makes Add throw; that failure is returned, and configDict
                    // keeps the entries read before it.
                    configDict.Add(item["name"].ToString(), item["value"].ToString());
                }
            }
            catch (Exception e)
            {
                return (new { success = false, message = e.Message });
            }

            return new { success = true };
        }

        /// <summary>
        /// Returns the current and default settings, filling each from the default file when it is
        /// empty; read errors are swallowed and leave that dictionary empty or partly filled.
        /// </summary>
        public object GetSASConfig()
        {
            if (configDict == null || configDict.Count == 0)
            {
                try
                {
                    String json = File.ReadAllText(defaultConfigFileName);
                    JObject root = JObject.Parse(json);
                    JToken array = root.GetValue("config");

                    foreach (JToken item in array)
                    {
                        configDict.Add(item["name"].ToString(), item["value"].ToString());
                    }
                }
                catch (Exception)
                {
                    //Ignore the exception
                }
            }

            // The default dictionary is filled once and never cleared, so later changes to the
            // default file are not picked up for the life of the instance.
            if (defaultConfigDict == null || defaultConfigDict.Count == 0)
            {
                try
                {
                    String json = File.ReadAllText(defaultConfigFileName);
                    JObject root = JObject.Parse(json);
                    JToken array = root.GetValue("config");

                    foreach (JToken item in array)
                    {
                        defaultConfigDict.Add(item["name"].ToString(), item["value"].ToString());
                    }
                }
                catch (Exception)
                {
                    //Ignore the exception
                }
            }

            return (new { config = configDict, defaultConfig = defaultConfigDict });
        }

        /// <summary>
        /// Merges client values into configDict: only keys already present are updated, matched
        /// without regard to case. Keys found only in _Config are dropped, and keys _Config lacks
        /// keep their old value.
        /// </summary>
        public object UpdateSASConfig(JObject _Config)
        {

            global.Logger.Log("-----Update SAS Configuration-----");

            try
            {
                var tempConfigDict = new Dictionary<string, string>();
                foreach (var pair in configDict)
                {
                    // A client property "TargetLocation" still matches the stored key
                    // "targetLocation".
                    var jToken = _Config.GetValue(pair.Key, StringComparison.OrdinalIgnoreCase);

                    if (jToken != null)
                    {
                        tempConfigDict.Add(pair.Key, jToken.Value<string>());
                    }
                    else
                    {
                        tempConfigDict.Add(pair.Key, pair.Value);
                    }

                }

                var tempMsg = "";
                // The log shows the values held before this update. A missing listed key ends the
                // log message early.
                try
                {
                tempMsg += string.Format("iqi  = {0}\n", configDict["iqi"].ToString());
                tempMsg += string.Format("pdi  = {0}\n", configDict["pdi"].ToString());
                tempMsg += string.Format("psi  = {0}\n", configDict["psi"].ToString());
                tempMsg += string.Format("pqi  = {0}\n", configDict["pqi"].ToString());
                tempMsg += string.Format("psi17  = {0}\n", configDict["psi17"].ToString());
                tempMsg += string.Format("pqi09  = {0}\n", configDict["pqi09"].ToString());
                tempMsg += string.Format("inputFile  = {0}\n", configDict["inputFile"].ToString());
                tempMsg += string.Format("targetLocation = {0}\n", configDict["targetLocation"].ToString());
                tempMsg += string.Format("poa  = {0}\n", configDict["poa"].ToString());
                tempMsg += string.Format("diagnosis  = {0}\n", configDict["diagnosis"].ToString());
                tempMsg += string.Format("procedure  = {0}\n", configDict["procedure"].ToString());
                tempMsg += string.Format("pday  = {0}\n", configDict["pday"].ToString());
                tempMsg += string.Format("aprdrg  = {0}\n", configDict["aprdrg"].ToString());
                tempMsg += string.Format("geo  = {0}\n", configDict["geo"].ToString());
                tempMsg += string.Format("TYPELVLP  = {0}\n", configDict["TYPELVLP"].ToString());
                tempMsg += string.Format("TYPELVLPDI  = {0}\n", configDict["TYPELVLPDI"].ToString());
                tempMsg += string.Format("IQIProvider  = {0}\n", configDict["IQIProvider"].ToString());
                tempMsg += string.Format("PDIProvider  = {0}\n", configDict["PDIProvider"].ToString());
                tempMsg += string.Format("PSIProvider  = {0}\n", configDict["PSIProvider"].ToString());
                tempMsg += string.Format("PSI17Provider  = {0}\n", configDict["PSI17Provider"].ToString());
                tempMsg += string.Format("TYPELVLA  = {0}\n", configDict["TYPELVLA"].ToString());
                tempMsg += string.Format("IQIArea  = {0}\n", configDict["IQIArea"].ToString());
                tempMsg += string.Format("PDIArea  = {0}\n", configDict["PDIArea"].ToString());
                tempMsg += string.Format("PSIArea  = {0}\n", configDict["PSIArea"].ToString());
                tempMsg += string.Format("PQIArea  = {0}\n", configDict["PQIArea"].ToString());
                tempMsg += string.Format("PQI09Area  = {0}\n", configDict["PQI09Area"].ToString());
                tempMsg += string.Format("export  = {0}\n", configDict["export"].ToString());
                tempMsg += string.Format("year  = {0}\n", configDict["year"].ToString());
                tempMsg += string.Format("popOption  = {0}\n", configDict["popOption"].ToString());
                tempMsg += string.Format("popFile  = {0}\n", configDict["popFile"].ToString());
                tempMsg += string.Format("printrecord  = {0}\n", configDict["printrecord"].ToString());
                tempMsg += string.Format("IQItitle  = {0}\n", configDict["IQItitle"].ToString());
                tempMsg += string.Format("PDItitle  = {0}\n", configDict["PDItitle"].ToString());
                tempMsg += string.Format("PSItitle  = {0}\n", configDict["PSItitle"].ToString());
                tempMsg += string.Format("PQItitle  = {0}\n", configDict["PQItitle"].ToString());
                tempMsg += string.Format("PSI17title  = {0}\n", configDict["PSI17title"].ToString());
                tempMsg += string.Format("PQI09title  = {0}", configDict["PQI09title"].ToString());
                }
                catch (KeyNotFoundException)
                {
                    // Log whatever was gathered.
                }
                global.Logger.Log(tempMsg);
                configDict.Clear();
                configDict = tempConfigDict;

                // Appends a trailing backslash so later path handling is uniform: C:\out becomes
                // C:\out\, while an empty value stays empty.
                if (configDict.ContainsKey("targetLocation") && configDict["targetLocation"].Length > 0 && configDict["targetLocation"][configDict["targetLocation"].Length - 1] != '\\')
                {
                    configDict["targetLocation"] = configDict["targetLocation"] + "\\";
                }

                return new { success = true };
            }
            catch (Exception e)
            {
                // Errors in the merge happen before configDict is replaced, so it keeps its
                // previous contents when failure is returned.
                global.Logger.ShowError(e.Message);
                return (new { success = false, message = e.Message });
            }
        }

        /// <summary>
        /// An empty configDict is first filled from the default config. Generation stops when the
        /// update call fails or no settings are loaded.
        /// </summary>
        public object GenerateFiles(JObject _Config)
        {


            //Update variable before generating files
            if (configDict.Count == 0)
            {
                // Loads the default settings first, because UpdateSASConfig only updates existing
                // keys and would otherwise have nothing to merge into.
                GetSASConfig();
            }
            var updateResult = UpdateSASConfig(_Config);
            // UpdateSASConfig returns an anonymous object, so success is read by reflection.
            if (!(bool)updateResult.GetType().GetProperty("success").GetValue(updateResult, null))
            {
                return updateResult;
            }
            // An empty dictionary at this point means the default file could not be read.
            if (configDict.Count == 0)
            {
                return (new { success = false, message = "No settings are loaded." });
            }

            string source = "SASCODE\\";
            // Used when the settings carry no targetLocation.
            string target = configDict.ContainsKey("targetLocation") ? configDict["targetLocation"] : @"c:\temp\SASQI\";
            List<string> filterList = new List<string>();
            string[] filters = { "iqi", "pdi", "pqi", "pqi09", "psi", "psi17" };

            // dischargeName and dischargeFolder are derived from inputFile on each run, and
            // saveConfig leaves them out through systemVars; D:\data\in.txt gives "in.txt" and
            // "D:\data".
            if (configDict.ContainsKey("inputFile"))
            {
                string name = Path.GetFileName(configDict["inputFile"]);
                string dischargeFolder = Path.GetDirectoryName(configDict["inputFile"]);

                if (configDict.ContainsKey("dischargeName"))
                {
                    configDict["dischargeName"] = name;
                }
                else
                {
                    configDict.Add("dischargeName", name);
                }

                if (configDict.ContainsKey("dischargeFolder"))
                {
                    configDict["dischargeFolder"] = dischargeFolder;
                }
                else
                {
                    configDict.Add("dischargeFolder", dischargeFolder);
                }
            }

            // With popOption "0", popFile is set to the text &PATHNAME.\ followed by the
            // population file name; saveConfig blanks it again before saving.
            if (configDict.ContainsKey("popOption") && configDict["popOption"] == "0")
            {
                string file = string.Format("&PATHNAME.\\{0}", populationfile);

                if (configDict.ContainsKey("popFile"))
                {
                    configDict["popFile"] = file;
                }
                else
                {
                    configDict.Add("popFile", file);
                }
            }

            // The timestamp uses the en-US 12-hour format whatever the machine culture is, and it
            // is saved with the config.
            if (configDict.ContainsKey("timestamp"))
            {
                configDict["timestamp"] = DateTime.Now.ToString("yyyy/MM/dd hh:mm tt", new CultureInfo("en-US"));
            }
            else
            {
                configDict.Add("timestamp", DateTime.Now.ToString("yyyy/MM/dd hh:mm tt", new CultureInfo("en-US")));
            }

            global.Logger.Log(string.Format("-----Generate SAS Package-----\nGenerating files into \"{0}\"", target));

            try
            {
                // Each module flag set to "true" or "True" adds its uppercase name, so psi17
                // becomes PSI17. process compares these names with template folder names
                // case-sensitively.
                for (var i = 0; i < filters.Length; i++)
                {
                    if (configDict.ContainsKey(filters[i]))
                    {
                        if (configDict[filters[i]] == "true" || configDict[filters[i]] == "True")
                        {
                            filterList.Add(filters[i].ToUpper());
                        }
                    }
                }
                // An exception here skips saveConfig, so nothing is saved and configDict keeps the
                // derived keys.
                process(source, target, filterList);
            }
            catch (Exception e)
            {
                global.Logger.ShowError(e.Message);
                return (new { success = false, message = e.Message });
            }
            // Runs only after a successful copy, and clears configDict.
            saveConfig();

            return (new { success = true, message = "The SAS files are generated and saved into folder: " + target });
        }

        /// <summary>
        /// Returns the lowercase names of the module folders under _path; a missing path gives an
        /// empty list.
        /// </summary>
        public object GetFolderList(string _path)
        {
            var filters = new List<string>() { "iqi", "pdi", "pqi", "pqi09", "psi", "psi17" };
            var folders = new List<string>();

            if (!Directory.Exists(_path))
            {
                return (folders);
            }
            var directories = Directory.EnumerateDirectories(_path);

            foreach (string directory in directories)
            {
                string dirName = Path.GetFileName(directory);

                // Matching ignores case, so a folder PSI17 is reported as psi17.
                if (filters.Contains(dirName.ToLower()))
                {
                    folders.Add(dirName.ToLower());
                }
            }

            return folders;
        }

        /// <summary>
        /// Returns the stratifier choices for a level and module: "provider" uses the PDI/PSI17
        /// file or the general provider file, and any other _type uses the area file.
        /// </summary>
        public object GetStratifiers(string _type, string _module)
        {
            if (_type == null || _module == null)
                return (new { success = false });

            string fileName = "";

            if (_type == "provider")
            {
                if (_module.ToUpper() == "PDI" || _module.ToUpper() == "PSI17")
                {
                    fileName = "stratifier_provider_pdi.json";
                }
                else
                {
                    fileName = "stratifier_provider.json";
                }
            }
            else
            {
                fileName = "stratifier_area.json";
            }

            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"SASConfig\" + fileName);

            if (!File.Exists(path))
            {
                return new { success = false, message = "No file." };
            }

            String json = File.ReadAllText(path);

            JArray array = JObject.Parse(json).GetValue("AvailableStratifiers") != null ? JObject.Parse(json).GetValue("AvailableStratifiers").Value<JArray>() : null;

            List<object> stratifiers = new List<object>();
            // Each entry needs _label, _enable, _id and _msg; the label is title-cased for
            // display.
            foreach (JToken item in array.Children())
            {
                stratifiers.Add(new
                {
                    label = UppercaseWords(item["_label"].Value<string>()),
                    enable = item["_enable"].Value<bool>(),
                    id = item["_id"].Value<int>(),
                    disDescription = item["_msg"].Value<string>()
                });
            }

            return new { result = new { stratifiers } };
        }
        /// <summary>
        /// Capitalizes the first character and every character after a space, so "risk adjusted
        /// rate" becomes "Risk Adjusted Rate". Hyphens and other separators do not start a word,
        /// and an empty string is returned unchanged.
        /// </summary>
        private string UppercaseWords(string value)
        {
            char[] array = value.ToCharArray();
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                {
                    array[0] = char.ToUpper(array[0]);
                }
            }
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                {
                    if (char.IsLower(array[i]))
                    {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }

        /// <summary>
        /// Opens the target folder through OpenSelectFolder. success is -1 when the folder is
        /// missing, 0 when the folder changed after the config file was written so the client can
        /// ask, and 1 when the folder was opened.
        /// </summary>
        public object OpenFolder(string targetFolder, string filePath)
        {
            // Doubled backslashes from the client are collapsed, so C:\\out becomes C:\out.
            string target = targetFolder == null ? null : targetFolder.Replace(@"\\", @"\");

            if (target == null)
            {
                return new { success = -1, message = "The folder is missing." };
            }
            else if (Directory.Exists(target))
            {
                var folderDateModified = System.IO.File.GetLastWriteTime(target);
                var configDateModified = System.IO.File.GetLastWriteTime(filePath);

                // Any positive difference counts as a later change, even one under a minute.
                if ((folderDateModified - configDateModified).TotalMinutes > 0)
                {
                    return new { success = 0, message = @"The SAS package under this target folder was modified 
                                                                 after this configuration was generated. Would you like to open the folder anyway?" };
                }

                QUALANIX.Business.OpenFolder.OpenSelectFolder(target);

                return new { success = 1 };
            }
            else
            {
                return new { success = -1, message = "The folder does not exist." };
            }
        }

        /// <summary>
        /// Deletes a file and reports the outcome: null and missing paths both give "No file is
        /// found.", and a failed delete returns the exception text.
        /// </summary>
        public object DeleteLogFile(string filePath)
        {
            bool success = false;
            string message = "No file is found.";

            if (filePath != null)
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                        success = true;
                        message = "";
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                    }
                }
            }

            return new { success = success, message = message };
        }

        /// <summary>
        /// call when user switch the winqi account.
        /// This will update all the user app folders and data
        /// </summary>
        public void UpdateUserAppFolder()
        {
            // Only the path changes; GetSASConfigFiles, HasUsersetup and saveConfig use the new
            // folder on their next call.
            sasconfigfolder = Path.Combine(global.UserAppDataFiles, @"appfiles\sasConfig\");
        }
    #endregion

    #region private

    /// <summary>
    /// Copies the template tree under CommonAppDataFiles into targetLocation, replacing #key#
    /// tokens in each file with values from configDict. The top call filters subfolders by module
    /// name, then recurses with a null filter, so everything below a selected module is copied.
    /// </summary>
    private void process(string sourceLocation, string targetLocation, List<string> filterList)
        {
            var commonData = Path.Combine(global.CommonAppDataFiles, sourceLocation);

            /*-----list the folders-----*/
            IEnumerable<string> alldirs;
            // With no modules selected, every top-level folder is copied.
            if (filterList != null && filterList.Count > 0)
            {
                alldirs = Directory.EnumerateDirectories(commonData).Where(x =>
                 filterList.Contains(Path.GetFileName(x)));
            }
            else
            {
                alldirs = Directory.EnumerateDirectories(commonData);
            }

            foreach (string dir in alldirs)
            {
                string dirName = Path.GetFileName(dir);
                var newTarget = Path.Combine(targetLocation, dirName);

                // Only top-level module folders are deleted before copying, so files from an
                // earlier package do not remain; deeper levels are created and written over.
                if (filterList != null && filterList.Count > 0 && Directory.Exists(newTarget))
                {
                    Directory.Delete(newTarget, true);
                }

                Directory.CreateDirectory(newTarget);
                process(dir, newTarget, null /*only filter the top folders*/);
            }

            // Top-level template files are copied only when no filter applies or popOption is "0";
            // files in deeper folders are always copied, since those calls get a null filter.
            if (filterList == null || filterList.Count == 0 ||
                 (filterList != null && filterList.Count > 0 && configDict.ContainsKey("popOption") && configDict["popOption"] == "0"))
            {
                /*------list the files------*/
                foreach (string file in Directory.EnumerateFiles(commonData))
                {
                    string allText = File.ReadAllText(file);

                    // Every key is tried on every file, so #geo# is replaced with
                    // configDict["geo"]; tokens with no matching key stay as written.
                    foreach (var key in configDict.Keys)
                    {
                        string value = configDict[key];
                        // targetLocation loses its trailing backslash, so C:\out\ becomes C:\out.
                        // dischargeName loses its last extension, so in.txt becomes in and a.b.txt
                        // becomes a.b.
                        if (key == "targetLocation")
                        {
                            if (value[value.Length - 1] == '\\')
                            {
                                value = value.Remove(value.Length - 1);
                            }
                        }
                        else if (key == "dischargeName")
                        {
                            value = value.LastIndexOf('.') == -1 ? value : value.Substring(0, value.LastIndexOf('.'));
                        }

                        allText = allText.Replace(string.Format("#{0}#", key), value);
                    }
                    // The output keeps the template file name and overwrites any file of that
                    // name.
                    File.WriteAllText(Path.Combine(targetLocation, Path.GetFileName(file)), allText);
                }
            }
        }

        /// <summary>
        /// Writes the settings just used to a new file named from the local time to the second
        /// (yyyyMMddHHmmss.sasconfig), then clears configDict so the next run starts from a fresh
        /// load.
        /// </summary>
        private void saveConfig()
        {
            DateTime lastRun = DateTime.Now;
            //Write to the log file
            global.Logger.Log(string.Format("-----Save SAS Generation Log-----\nA new SAS Package is generated at {0}", lastRun.ToString("yyyy/MM/dd HH:mm:ss")));

            if (!Directory.Exists(sasconfigfolder))
            {
                Directory.CreateDirectory(sasconfigfolder);
            }
            string outPath = Path.Combine(sasconfigfolder, lastRun.ToString("yyyyMMddHHmmss") + ".sasconfig");
            var data = new List<object>();

            // popFile is blanked when popOption is "0", so the generated path is not stored and is
            // rebuilt on the next run.
            if (configDict.ContainsKey("popOption") && configDict["popOption"] == "0")
            {
                if (configDict.ContainsKey("popFile"))
                {
                    configDict["popFile"] = "";
                }
                else
                {
                    configDict.Add("popFile", "");
                }
            }

            // systemVars keys are left out because GenerateFiles derives them again from
            // inputFile.
            foreach (var item in configDict)
            {
                if (!systemVars.Contains(item.Key))
                {
                    data.Add(new { name = item.Key, value = item.Value });
                }
            }
            configDict.Clear();

            // The saved object holds the release version and the list of name/value pairs, the
            // shape that LoadSASConfig and GetFileInfo read back.
            QUALANIX.Business.RecordAPICalls.SaveToFile(
                 new
                 {
                     version = QUALANIX.global.ReleaseVersion,
                     config = data
                 },
                 outPath);

        }

        /// <summary>
        /// Summarizes a saved config for the file list. It reports the version, the uppercase names
        /// of modules whose value is "true" in any case, and targetLocation, or "Unknown" when that
        /// key is absent.
        /// </summary>
        private object GetFileInfo(string fileLoc)
        {
            string version = "";
            string targetLocation = "Unknown";
            List<string> filters = new List<string>();

            try
            {
                String json = File.ReadAllText(fileLoc);
                JObject root = JObject.Parse(json);

                version = root.GetValue("version", StringComparison.OrdinalIgnoreCase) != null ? root.GetValue("version", StringComparison.OrdinalIgnoreCase).Value<string>() : "";
                JToken array = root.GetValue("config");
                foreach (JToken item in array)
                {
                    if (item["name"].ToString().ToLower() == "iqi" || item["name"].ToString().ToLower() == "pqi" || item["name"].ToString().ToLower() == "pdi" || item["name"].ToString().ToLower() == "psi"
                        || item["name"].ToString().ToLower() == "psi17" || item["name"].ToString().ToLower() == "pqi09")
                    {
                        if (item["value"].ToString().ToLower() == "true")
                        {
                            filters.Add(item["name"].ToString().ToUpper());
                        }
                    }
                    if (item["name"].ToString().ToLower() == "targetlocation")
                    {
                        targetLocation = item["value"].ToString();
                    }
                }

                return new
                {
                    version = version,
                    selectedModules = filters,
                    targetLocation = targetLocation
                };

            }
            catch (Exception)
            {
                // A read or parse error returns whatever was gathered before it, so one bad file
                // does not fail the whole list.
                return new
                {
                    version = version,
                    selectedModules = filters,
                    targetLocation = targetLocation
                };
            }
        }
        #endregion

        #endregion


    }

}
