/*
 * Keeps a list of recorded API calls and writes report templates as indented JSON files.
 * RecordtoList keeps one entry per URL and replaces the parameters when a URL is recorded again.
 * CreateReportTemplate wraps such a list with the template type, description, release version and
 * loaded input file, checks the name and target path, and then calls SaveToFile.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace QUALANIX.Business
{
    /// <summary>
    /// Contains ops to create and save templates
    /// </summary>
    public static class RecordAPICalls
    {
        /// <summary>
        /// Record interface call
        /// </summary>
        public static List<QUALANIX.Models.ApiService> RecordtoList(List<QUALANIX.Models.ApiService> _serviceList, string _apiurl, JObject _apiparam)
        {
            // URLs are matched without regard to case, so two URLs differing only in case share
            // one entry. A given list is changed in place and also returned; a null list yields a
            // new one-entry list.
            if (_serviceList != null)
            {
                bool skipInsert = false;
                foreach (QUALANIX.Models.ApiService api in _serviceList)
                {
                    //Overwrite previous record if same URL is being processed
                    if (api.apiurl.Equals(_apiurl, StringComparison.OrdinalIgnoreCase))
                    {
                        api.apiparam = _apiparam;
                        skipInsert = true;
                        break;
                    }
                }
                if (!skipInsert)
                {
                    _serviceList.Add(new QUALANIX.Models.ApiService() { apiurl = _apiurl, apiparam = _apiparam });
                }
            }
            else
            {
                _serviceList = new List<QUALANIX.Models.ApiService>();
                _serviceList.Add(new QUALANIX.Models.ApiService() { apiurl = _apiurl, apiparam = _apiparam });
            }

            return _serviceList;
        }

        /// <summary>
        /// Returns {success, message}, where message holds the written path on success. The name is
        /// trimmed and given the .ahrqtemp extension, so " Q1 " becomes Q1.ahrqtemp in the user
        /// template folder.
        /// </summary>
        public static Object CreateReportTemplate(string reportType, string _tempName, string _tempDescript, string _filePath, Object _apiServicesList, bool isOverwrite)
        {
            //Prepare parameters to be written into the json template file
            string _tempType = "custom";
            
            string _apiVersion = global.ReleaseVersion;
            
            string selectedFileInput = global.options.LoadedInputFilename;
            string _report_Filename = _tempName.Trim() + ".ahrqtemp";
            string _report_FilenameDefPath = Path.Combine(global.UserAppDataFiles, global.reportTempDir);

            // Names containing characters that are invalid in a file name are rejected before any
            // folder or file is touched.
            if (_tempName.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return new { success = false, message = "The template name '" + _tempName.Trim() + "' is not a valid file name! Please rename your template and try again.<br/><br/>" };
            }

            object _template = new object();
            
            if (reportType == "Patient"){
                _template = new
                {
                    tempType = _tempType,
                    reportType = reportType,
                    description = _tempDescript,
                    version = _apiVersion,
                    inputFile = selectedFileInput,
                    apiServices = _apiServicesList
                };
            }
            else{
                _template = new
                {
                    tempType = _tempType,
                    reportType = reportType,
                    description = _tempDescript,
                    version = _apiVersion,
                    inputFile = selectedFileInput,
                    apiServices = _apiServicesList
                };
            }

            //ReportFile use case
            string _reportTempFilePath = _filePath != null && _filePath != "" ? _filePath : Path.Combine(_report_FilenameDefPath, _report_Filename);
            Directory.CreateDirectory(_report_FilenameDefPath);   // a new profile has no template folder yet

            // Overwrite mode needs the existing template's path. The same name, ignoring case and
            // extension, rewrites that file. A different name saves under the default folder,
            // fails if that name already exists, and deletes the old file only after a successful
            // save, which acts as a rename.
            if (isOverwrite)
            {
                if (_filePath != null && _filePath != "")
                {
                    if (_tempName.Trim().Equals(Path.GetFileNameWithoutExtension(_filePath).Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return SaveToFile(_template, _reportTempFilePath);
                    }
                    else
                    {
                        _reportTempFilePath = Path.Combine(_report_FilenameDefPath, _report_Filename);
                        if (File.Exists(_reportTempFilePath))
                        {
                            return new { success = false, message = "The template name '" + _tempName.Trim() + "' is already used! Please rename your template and try again.<br/><br/>" };
                        }
                        else
                        {
                            Object _saveResult = SaveToFile(_template, _reportTempFilePath);
                            if ((bool)JObject.FromObject(_saveResult)["success"])
                            {
                                File.Delete(_filePath);
                            }

                            return _saveResult;
                        }
                    }
                }
                else
                {
                    return new { success = false, message = "The file path is missing. Please try again.<br/><br/>" };
                }
            }
            else
            {
                // Without overwrite, a given _filePath is the target; otherwise the default-folder
                // path is. Either way the target must not exist yet.
                if (File.Exists(_reportTempFilePath))
                {
                    return new { success = false, message = "The template name '" + _tempName.Trim() + "' is already used! Please rename your template and try again.<br/><br/>" };
                }
                else
                {
                    return SaveToFile(_template, _reportTempFilePath);
                }
            }
        }

        /// <summary>
        /// Serialises data with Json.NET as indented JSON and replaces the file's contents. Any
        /// exception is returned as {success = false, message} instead of being thrown.
        /// </summary>
        public static Object SaveToFile(Object data, string t_path)
        {
            try
            {
                if (!File.Exists(t_path))
                {
                    // Create a file to write to.   
                    using (File.Create(t_path)) {  }
                }
                string json = JsonConvert.SerializeObject(data, Formatting.Indented);
                
                File.WriteAllText(t_path, json);

                return new { success = true, message = t_path };
            }  
            catch (Exception ex)  {
                return new { success = false, message = ex.Message };            
            }
        }
    }
}
